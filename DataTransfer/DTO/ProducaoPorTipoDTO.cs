using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Produção recebida por tipo de origem (lavoura própria, terceiros...), em quilos e sacas de 60 kg.</summary>
    public class ProducaoPorTipoDTO
    {
        public List<TipoDTO> Tipos { get; set; } = new List<TipoDTO>();

        public decimal TotalEmKg { get; set; }

        public class TipoDTO
        {
            public string Tipo { get; set; }

            public int NumeroDeCargas { get; set; }

            public decimal PesoLiquidoFinal { get; set; }

            public decimal Sacas { get; set; }

            public decimal Percentual { get; set; }
        }
    }
}
