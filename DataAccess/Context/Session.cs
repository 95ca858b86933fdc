/*
 * Plain data for one session, which SessionController creates and stores by SessionId; nothing
 * here checks or copies values.
 */
using Domain.Administracao;

namespace DataAccess.Context
{
    public class Session
    {
        public string SessionId { get; set; }
        public string NomeDoBancoDeDados { get; set; }
        public UsuarioBO Usuario { get; set; }
        public string NomeDoComputadorCliente { get; set; }
        public int NumeroDeLogins { get; set; }
    }
}
