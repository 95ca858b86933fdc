/*
 * Carries a company's Id, Nome, RazaoSocial, CnpjCpf string and an Ativa flag.
 */
namespace DataTransfer.DTO
{
    public class EmpresaIntegracaoDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string RazaoSocial { get; set; }
        public string CnpjCpf { get; set; }
        public bool Ativa { get; set; }
    }
}
