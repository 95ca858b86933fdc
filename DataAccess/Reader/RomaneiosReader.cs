/*
 * Lists the loads of one agricultural year, harvest and crop with their net weight totals, reusing
 * RomaneioDeEntradaReader's table and mapping.
 */
using System.Linq;
using DataTransfer.DTO;

namespace DataAccess.Reader
{
    public class RomaneiosReader
    {
        /// <summary>As cargas recebidas do ano agrícola, safra e cultura, por data, com os totais.</summary>
        public RomaneiosDTO Lista(int idAnoAgricola, string safra, int idCultura)
        {
            // Safra is compared by exact string equality, and ties on Data are ordered by Id so
            // the order is stable. Totals are summed over this same list, so no match gives zero
            // totals.
            var romaneios = RomaneioDeEntradaReader.Romaneios.Where(r => r.IdAnoAgricola == idAnoAgricola && r.Safra == safra && r.IdCultura == idCultura)
                .OrderBy(r => r.Data).ThenBy(r => r.Id).ToList();
            return new RomaneiosDTO
            {
                Romaneios = romaneios.Select(RomaneioDeEntradaReader.ParaDTO).ToList(),
                PesoLiquido = romaneios.Sum(r => r.PesoLiquido),
                PesoLiquidoFinal = romaneios.Sum(r => r.PesoLiquidoFinal)
            };
        }
    }
}
