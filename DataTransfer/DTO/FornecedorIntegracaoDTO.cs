/*
 * Flat supplier record for integration: id, legal and trade names, CnpjCpf, state registration,
 * and city and state as text.
 */
namespace DataTransfer.DTO
{
    public class FornecedorIntegracaoDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string NomeFantasia { get; set; }
        public string CnpjCpf { get; set; }
        public string InscricaoEstadual { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
    }
}
