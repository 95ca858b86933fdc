/*
 * Carries a user's login data, the client machine's name and IP address and the target database
 * name, with no behaviour.
 */
namespace Domain.dto
{
    public class CredenciaisDeUsuario
    {
        public string EnderecoIpDoComputadorCliente { get; set; }
        public string NomeDoBancoDeDados { get; set; }
        public string NomeDoComputadorCliente { get; set; }
        public string NomeDoUsuario { get; set; }
        public string NomeDoUsuarioNoWindows { get; set; }
        public string SenhaDoUsuario { get; set; }
    }
}
