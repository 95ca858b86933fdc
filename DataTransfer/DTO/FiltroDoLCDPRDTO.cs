using System;

namespace DataTransfer.DTO
{
    /// <summary>O produtor (empresa) e o período do LCDPR.</summary>
    public class FiltroDoLCDPRDTO
    {
        public int IdEmpresa { get; set; }
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
    }
}
