/*
 * Builds a three-level tree of the received loads from RomaneioDeEntradaReader.Romaneios:
 * agricultural year, then safra, then culture, with each level ordered by its key. Every node
 * holds the number of loads and the summed PesoLiquidoFinal beneath it. It also holds the ids of
 * its path, so a culture node carries its year and safra too.
 */
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;

namespace DataAccess.Reader
{
    /// <summary>As cargas recebidas em árvore: ano agrícola, safra, cultura.</summary>
    public class ArvoreDeCargasReader
    {
        public ArvoreDeCargasDTO Cria()
        {
            var banco = WorkingUnit.GetDb().Banco;
            // Names are read once into dictionaries. A year or culture missing from its table
            // still gets a node, described as "Ano agrícola " or "Cultura " followed by its id.
            var anos = banco.Tabela<AnoAgricolaBO>().ToDictionary(a => a.Id, a => a.Nome);
            var culturas = banco.Tabela<CulturaBO>().ToDictionary(c => c.Id, c => c.Nome);
            var arvore = new ArvoreDeCargasDTO();
            foreach (var ano in RomaneioDeEntradaReader.Romaneios.GroupBy(r => r.IdAnoAgricola).OrderBy(g => g.Key))
            {
                var noDoAno = new ArvoreDeCargasDTO.NoDTO { Descricao = anos.TryGetValue(ano.Key, out var nome) ? nome : "Ano agrícola " + ano.Key, IdAnoAgricola = ano.Key, NumeroDeCargas = ano.Count(), PesoLiquidoFinal = ano.Sum(r => r.PesoLiquidoFinal) };
                foreach (var safra in ano.GroupBy(r => r.Safra).OrderBy(g => g.Key))
                {
                    var noDaSafra = new ArvoreDeCargasDTO.NoDTO { Descricao = safra.Key, IdAnoAgricola = ano.Key, Safra = safra.Key, NumeroDeCargas = safra.Count(), PesoLiquidoFinal = safra.Sum(r => r.PesoLiquidoFinal) };
                    noDaSafra.Nos = safra.GroupBy(r => r.IdCultura).OrderBy(g => g.Key).Select(c => new ArvoreDeCargasDTO.NoDTO
                    {
                        Descricao = culturas.TryGetValue(c.Key, out var cultura) ? cultura : "Cultura " + c.Key,
                        IdAnoAgricola = ano.Key, Safra = safra.Key, IdCultura = c.Key, NumeroDeCargas = c.Count(), PesoLiquidoFinal = c.Sum(r => r.PesoLiquidoFinal)
                    }).ToList();
                    noDoAno.Nos.Add(noDaSafra);
                }
                arvore.Nos.Add(noDoAno);
            }
            return arvore;
        }
    }
}
