using System;

namespace DataTransfer.DTO
{
    /// <summary>Período da produção; packing house e embaladeira são opcionais.</summary>
    public class FiltroDaProducaoPorEmbaladeiraDTO
    {
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public int? IdPackingHouse { get; set; }
        public int? IdEmbaladeira { get; set; }
    }
}
