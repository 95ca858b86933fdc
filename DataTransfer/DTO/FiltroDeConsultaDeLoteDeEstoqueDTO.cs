/*
 * Pairs a stock item id with a lot number to query lots.
 */
namespace DataTransfer.DTO
{
    public class FiltroDeConsultaDeLoteDeEstoqueDTO
    {
        public int IdItemDeEstoque { get; set; }
        public string NumeroDoLote { get; set; }
    }
}
