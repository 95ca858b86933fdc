/*
 * Breaks down received loads of one agricultural year and safra, optionally limited to one
 * culture, by origin type. Each type gets its final net weight, its sacks and its share of the
 * total.
 */
using System;
using System.Linq;
using DataTransfer.DTO;

namespace DataAccess.Reader
{
    public class ProducaoPorTipoReader
    {
        /// <summary>As cargas recebidas do ano agrícola e safra (e cultura, quando pedida) por tipo de origem, com a parte de cada tipo.</summary>
        public ProducaoPorTipoDTO Consulta(FiltroDeProducaoPorTipoDTO filtro)
        {
            var cargas = RomaneioDeEntradaReader.Romaneios.Where(r => r.IdAnoAgricola == filtro.IdAnoAgricola && r.Safra == filtro.Safra && (filtro.IdCultura == null || r.IdCultura == filtro.IdCultura)).ToList();
            // TotalEmKg is set before the groups are built because Percentual reads it.
            var producao = new ProducaoPorTipoDTO { TotalEmKg = cargas.Sum(r => r.PesoLiquidoFinal) };
            // A null origin type is grouped under the empty string. Sacas divides kilos by 60, so
            // 6000 gives 100. Percentual is the group's share of the total, so 2500 of 10000 gives
            // 25, and it is 0 when the total is 0.
            producao.Tipos = cargas.GroupBy(r => r.TipoDeOrigem ?? "").OrderBy(g => g.Key).Select(g => new ProducaoPorTipoDTO.TipoDTO
            {
                Tipo = g.Key,
                NumeroDeCargas = g.Count(),
                PesoLiquidoFinal = g.Sum(r => r.PesoLiquidoFinal),
                Sacas = Math.Round(g.Sum(r => r.PesoLiquidoFinal) / 60, 2),
                Percentual = producao.TotalEmKg == 0 ? 0 : Math.Round(g.Sum(r => r.PesoLiquidoFinal) * 100 / producao.TotalEmKg, 2)
            }).ToList();
            return producao;
        }
    }
}
