/*
 * Reports a part's stock at one storage location: quantity, value and average cost, which nothing
 * here recomputes from the other two.
 */
namespace DataTransfer.DTO
{
    public class EstoqueDePecaIntegracaoDTO
    {
        public int IdItemDeEstoque { get; set; }
        public string Nome { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public string LocalDeArmazenagem { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Valor { get; set; }
        public decimal CustoMedio { get; set; }
    }
}
