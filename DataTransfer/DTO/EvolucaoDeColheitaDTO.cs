using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Colheita recebida dia a dia, com o acumulado, em quilos e em sacas de 60 kg.</summary>
    public class EvolucaoDeColheitaDTO
    {
        public List<DiaDTO> Dias { get; set; } = new List<DiaDTO>();

        public decimal TotalEmKg { get; set; }

        public decimal TotalEmSacas { get; set; }

        public class DiaDTO
        {
            public DateTime Data { get; set; }

            public int NumeroDeCargas { get; set; }

            public decimal PesoLiquidoFinal { get; set; }

            public decimal AcumuladoEmKg { get; set; }

            public decimal AcumuladoEmSacas { get; set; }
        }
    }
}
