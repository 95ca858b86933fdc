/*
 * Describes a sale awaiting approval. AprovacaoBuilder uses IdOrigem as the document id and
 * Justificativa as the description, and serializes the whole object.
 */
namespace DataTransfer.DTO
{
    public class VendaAInadimplenteDTO
    {
        public int IdOrigem { get; set; }
        public int IdEmpresa { get; set; }
        public int IdCliente { get; set; }
        public decimal Valor { get; set; }
        public string Justificativa { get; set; }
    }
}
