using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Estoques;
using Domain.Frota;
using Domain.Imobilizado;

namespace DataAccess.Repository
{
    /// <summary>
    /// Históricos de horímetro/odômetro dos itens do imobilizado, montados das leituras gravadas nas
    /// manutenções de ativos fixos das requisições de materiais (data = emissão da requisição) e nos
    /// abastecimentos de combustível (o horímetro, ou o odômetro).
    /// </summary>
    public class HistoricoDeHorimetroOdometroRepository : BasicRepository<RequisicaoDeMaterialBO>
    {
        public HistoricoDeHorimetroOdometroRepository() : base(new Repositorio())
        {
        }

        /// <summary>Um histórico por item que tem leituras; os itens sem leitura ficam de fora.</summary>
        public IEnumerable<HistoricoDeHorimetroOdometroBO> ListaHistoricos(List<int> idsItensDeImobilizado)
        {
            var itens = WorkingUnit.GetDb().Banco.Tabela<ItemDeImobilizadoBO>();
            return Tabela
                .SelectMany(r => r.ManutencoesDeAtivoFixo.Select(m => new { r.DataDeEmissao, m.IdItemDeImobilizado, m.LeituraHorimetro }))
                .Concat(WorkingUnit.GetDb().Banco.Tabela<AbastecimentoDeCombustivelBO>().Where(a => (a.Horimetro ?? a.Odometro) != null)
                    .Select(a => new { DataDeEmissao = a.DataReferencia, IdItemDeImobilizado = (int?)a.IdItemDeImobilizado, LeituraHorimetro = (a.Horimetro ?? a.Odometro).Value }))
                .Where(l => l.IdItemDeImobilizado != null && idsItensDeImobilizado.Contains(l.IdItemDeImobilizado.Value))
                .GroupBy(l => l.IdItemDeImobilizado.Value)
                .Select(g => new HistoricoDeHorimetroOdometroBO
                {
                    Item = itens.FirstOrDefault(i => i.Id == g.Key) ?? new ItemDeImobilizadoBO { Id = g.Key },
                    Leituras = g.OrderBy(l => l.DataDeEmissao).Select(l => new HistoricoDeHorimetroOdometroBO.Leitura { Data = l.DataDeEmissao, Valor = l.LeituraHorimetro }).ToList()
                })
                .ToList();
        }
    }
}
