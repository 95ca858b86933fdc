using System;

namespace Domain
{
    /// <summary>
    /// Registro de uma execução de integração: o que veio do sistema externo (Dados), quantos itens,
    /// quantos foram aceitos e as exceções dos recusados.
    /// </summary>
    public class EventoDeIntegracaoBO : BasicBO
    {
        public string Dados { get; set; }
        public DateTime DataEHora { get; set; }
        public string Origem { get; set; }
        public string Excecoes { get; set; }
        public int NumeroDeItens { get; set; }
        public int NumeroDeSucessos { get; set; }
        public int NumeroDeExcecoes { get; set; }
    }
}
