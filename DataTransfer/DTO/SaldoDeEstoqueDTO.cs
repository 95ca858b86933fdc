/*
 * Holds a stock balance as quantity, value and average cost, with no computation.
 */
namespace DataTransfer.DTO
{
    public class SaldoDeEstoqueDTO
    {
        public decimal Quantidade { get; set; }

        public decimal Valor { get; set; }

        public decimal CustoMedio { get; set; }
    }
}
