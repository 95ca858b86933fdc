/*
 * Holds a list of RomaneioDeEntradaDTO, which starts empty, and two net weight totals stored as
 * plain values.
 */
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    public class RomaneiosDTO
    {
        public List<RomaneioDeEntradaDTO> Romaneios { get; set; } = new List<RomaneioDeEntradaDTO>();

        public decimal PesoLiquido { get; set; }

        public decimal PesoLiquidoFinal { get; set; }
    }
}
