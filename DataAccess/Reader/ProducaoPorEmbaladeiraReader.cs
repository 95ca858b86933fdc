/*
 * Reports each embaladeira's boxes and kilos per day. Production orders in the period, optionally
 * limited to one packing house, supply the day. Their pallets that have boxes supply a per-box
 * weight. Each box is credited to its embaladeira, and the group's kilos pick a range through
 * FaixasDeProducaoEmbaladeiras.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Packing;
using Constants.Constants;

namespace DataAccess.Reader
{
    public class ProducaoPorEmbaladeiraReader
    {
        /// <summary>
        /// A produção de cada embaladeira por dia (a data da ordem de produção) no período: as caixas
        /// que embalou e os seus quilos (o volume do pallet dividido pelas caixas dele), com a faixa.
        /// </summary>
        public List<ProducaoPorEmbaladeiraDTO> ListaProducao(FiltroDaProducaoPorEmbaladeiraDTO filtro)
        {
            var banco = WorkingUnit.GetDb().Banco;
            // Orders are keyed by id so each box can reach its order's date through its pallet.
            var ordens = banco.Tabela<OrdemDeProducaoPackingBO>()
                .Where(o => filtro.DataInicial.Date <= o.Data && o.Data <= filtro.DataFinal.Date && (filtro.IdPackingHouse == null || o.IdPackingHouse == filtro.IdPackingHouse))
                .ToDictionary(o => o.Id);
            // Only pallets of the selected orders are kept, and pallets with zero boxes are left
            // out, so the per-box division never divides by zero.
            var pallets = banco.Tabela<PalletDaProducaoPackingBO>().Where(p => ordens.ContainsKey(p.IdOrdemDeProducao) && p.Caixas > 0).ToDictionary(p => p.Id);
            var embaladeiras = banco.Tabela<EmbaladeiraBO>().ToDictionary(e => e.Id);
            return banco.Tabela<CaixaDePalletDaProducaoPackingBO>()
                .Where(c => pallets.ContainsKey(c.IdPalletDaProducao) && (filtro.IdEmbaladeira == null || c.IdEmbaladeira == filtro.IdEmbaladeira))
                .GroupBy(c => new { c.IdEmbaladeira, ordens[pallets[c.IdPalletDaProducao].IdOrdemDeProducao].Data })
                .Select(g =>
                {
                    // Each box adds its pallet's Volume divided by Caixas, so 3 boxes from a
                    // pallet of 600 over 50 boxes add 36.
                    var quilos = g.Sum(c => pallets[c.IdPalletDaProducao].Volume / pallets[c.IdPalletDaProducao].Caixas);
                    // An unknown embaladeira gives a null name. Results are sorted by date and
                    // then name.
                    return new ProducaoPorEmbaladeiraDTO
                    {
                        IdEmbaladeira = g.Key.IdEmbaladeira,
                        NomeDaEmbaladeira = embaladeiras.TryGetValue(g.Key.IdEmbaladeira, out var embaladeira) ? embaladeira.Nome : null,
                        Data = g.Key.Data,
                        Caixas = g.Count(),
                        Quilos = quilos,
                        Faixa = FaixasDeProducaoEmbaladeiras.ObterFaixa(quilos)
                    };
                })
                .OrderBy(p => p.Data).ThenBy(p => p.NomeDaEmbaladeira)
                .ToList();
        }
    }
}
