/*
 * Builds the harvest evolution for one agricultural year and harvest. Field loads are grouped by
 * calendar day in date order, and each day carries its load count, its net weight and the running
 * total in kilograms and in 60 kg bags.
 */
using System;
using System.Linq;
using DataTransfer.DTO;
using Domain.Graos;

namespace DataAccess.Reader
{
    public class RelatorioDeEvolucaoDeColheitaReader
    {
        /// <summary>A colheita (cargas da lavoura) do ano agrícola e safra recebida por dia, com o acumulado em kg e sacas de 60 kg.</summary>
        public EvolucaoDeColheitaDTO MontaRelatorio(int idAnoAgricola, string safra)
        {
            var relatorio = new EvolucaoDeColheitaDTO();
            foreach (var dia in RomaneioDeEntradaReader.Romaneios.Where(r => r.IdAnoAgricola == idAnoAgricola && r.Safra == safra && r.TipoDeOrigem == RomaneioDeEntradaBO.Lavoura)
                .GroupBy(r => r.Data.Date).OrderBy(g => g.Key))
            {
                var peso = dia.Sum(r => r.PesoLiquidoFinal);
                relatorio.TotalEmKg += peso;
                // Bags are recomputed each day from the running kilograms rather than summed, so
                // rounding never accumulates: 12,345 kg gives 205.75 bags.
                relatorio.Dias.Add(new EvolucaoDeColheitaDTO.DiaDTO
                {
                    Data = dia.Key, NumeroDeCargas = dia.Count(), PesoLiquidoFinal = peso,
                    AcumuladoEmKg = relatorio.TotalEmKg, AcumuladoEmSacas = Math.Round(relatorio.TotalEmKg / 60, 2)
                });
            }
            relatorio.TotalEmSacas = Math.Round(relatorio.TotalEmKg / 60, 2);
            return relatorio;
        }
    }
}
