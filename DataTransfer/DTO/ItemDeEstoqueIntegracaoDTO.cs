/*
 * Integration view of a stock item, carrying the unit of measure as a nullable id and as text.
 */
namespace DataTransfer.DTO
{
    public class ItemDeEstoqueIntegracaoDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Classe { get; set; }
        public int? IdUnidadeDeMedida { get; set; }
        public string UnidadeDeMedida { get; set; }
        public string GTIN { get; set; }
    }
}
