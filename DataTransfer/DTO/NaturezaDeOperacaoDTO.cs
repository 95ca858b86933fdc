/*
 * Operation nature: description, an accounting flag, and optional debit, credit and cost ledger
 * account ids.
 */
namespace DataTransfer.DTO
{
    public class NaturezaDeOperacaoDTO
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public bool IsContabilizavel { get; set; }
        public int? IdContaContabilDeDebito { get; set; }
        public int? IdContaContabilDeCredito { get; set; }
        public int? IdContaContabilDeCusto { get; set; }
    }
}
