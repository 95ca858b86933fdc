using System;

namespace DataTransfer.DTO
{
    /// <summary>Filtro dos lançamentos do IRPF; um campo nulo não filtra.</summary>
    public class FiltroDeLancamentosIRPFDTO
    {
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        public int? IdContaIRPF { get; set; }
        public int? IdImovelRural { get; set; }
    }
}
