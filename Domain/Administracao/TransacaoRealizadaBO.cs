using System;

namespace Domain.Administracao
{
    /// <summary>
    /// Linha da auditoria: quem fez o quê, em que módulo e sobre quais registros.
    /// </summary>
    public class TransacaoRealizadaBO : BasicBO
    {
        public DateTime DataEHora { get; set; }
        public int? IdUsuario { get; set; }
        public string NomeDoUsuario { get; set; }
        public string NomeDoComputadorCliente { get; set; }
        public string EnderecoIpDoComputadorCliente { get; set; }
        public string Modulo { get; set; }
        public string Operacao { get; set; }
        public string Ids { get; set; }
        public string Complemento { get; set; }
    }
}
