using System;

namespace DataTransfer.DTO
{
    public class EventoDeIntegracaoDTO
    {
        public int Id { get; set; }
        public DateTime DataEHora { get; set; }
        public string Origem { get; set; }
        public int NumeroDeItens { get; set; }
        public int NumeroDeSucessos { get; set; }
        public int NumeroDeExcecoes { get; set; }
        public string Excecoes { get; set; }

        /// <summary>O que veio do servidor; só na consulta de um evento.</summary>
        public string Dados { get; set; }
    }
}
