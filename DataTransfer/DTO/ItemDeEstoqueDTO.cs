/*
 * Stock item: name, GTIN, type id and Classe text; unit and ledger account ids are optional, plus
 * an agricultural-product flag.
 */
namespace DataTransfer.DTO
{
    public class ItemDeEstoqueDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string GTIN { get; set; }
        public int IdTipo { get; set; }
        public string Classe { get; set; }
        public int? IdUnidadeDeMedida { get; set; }
        public int? IdContaContabil { get; set; }
        public bool IsProdutoAgricola { get; set; }
    }
}
