using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Cargas recebidas por ano agrícola, safra e cultura, com a contagem e o peso final de cada nó.</summary>
    public class ArvoreDeCargasDTO
    {
        public List<NoDTO> Nos { get; set; } = new List<NoDTO>();

        public class NoDTO
        {
            public string Descricao { get; set; }

            public int IdAnoAgricola { get; set; }

            public string Safra { get; set; }

            public int? IdCultura { get; set; }

            public int NumeroDeCargas { get; set; }

            public decimal PesoLiquidoFinal { get; set; }

            public List<NoDTO> Nos { get; set; } = new List<NoDTO>();
        }
    }
}
