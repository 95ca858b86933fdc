using System;

namespace DataTransfer.DTO
{
    /// <summary>Período do balancete do IRPF; sem imóvel, todos.</summary>
    public class FiltroDoBalanceteIRPFDTO
    {
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public int? IdImovelRural { get; set; }
    }
}
