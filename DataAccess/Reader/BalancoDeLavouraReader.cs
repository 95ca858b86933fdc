/*
 * Builds one balance row per plot. Every lookup table and grouping is loaded once up front, with
 * insumo costs and sold items grouped into lookups keyed by plot Id. The loop then combines each
 * plot's production, costs and revenues. All data is read from in-memory tables of the working
 * unit's database, so the result reflects that database's current lists.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataAccess.DBView;
using Domain.ContabilidadeGerencial;
using Domain.ControleAgricola;
using Domain.Estoques;
using Domain.Graos;
using Domain.Vendas;

namespace DataAccess.Reader
{
    /// <summary>
    /// O resultado de cada lavoura: a produção (peso líquido final dos romaneios de entrada vindos de
    /// lavoura do mesmo ano, safra e cultura, rateado pela área), os custos variáveis (insumos das
    /// ordens de serviço), os fixos (serviços internos das ordens: valor por ha × área) e as receitas:
    /// o valor total dos itens das notas de saída não canceladas com a lavoura de origem, menos os das
    /// devoluções (entradas), deduzidos o ICMS, o PIS e a COFINS desses itens.
    /// </summary>
    public class BalancoDeLavouraReader
    {
        public IEnumerable<BalancoDeLavouraDBView> ListaBalancos()
        {
            var banco = WorkingUnit.GetDb().Banco;
            var lavouras = banco.Tabela<LavouraBO>();
            var fazendas = banco.Tabela<FazendaBO>().ToDictionary(f => f.Id);
            var culturas = banco.Tabela<CulturaBO>().ToDictionary(c => c.Id);
            var anos = banco.Tabela<AnoAgricolaBO>().ToDictionary(a => a.Id);
            // Indexing a lookup with a plot that has no entries yields an empty sequence, so that
            // plot's variable cost sums to 0.
            var insumos = new BICustosAgricolasPorEtapaReader().ListaCustosDasLavouras().ToLookup(c => c.Key, c => c.Value.Valor);
            // Cancelled orders add no fixed cost; the status match is on exact text.
            var ordens = banco.Tabela<OrdemDeServicoBO>().Where(o => o.Situacao != "Cancelada").ToList();
            var romaneios = banco.Tabela<RomaneioDeEntradaBO>().Where(r => r.TipoDeOrigem == RomaneioDeEntradaBO.Lavoura).ToList();
            // Entries are returns and get sign -1: a sale of 100 and a return of 30 from the same
            // plot net to 70 gross, and their taxes net the same way.
            var vendidos = (from nota in banco.Tabela<NotaFiscalDeSaidaBO>().Where(n => n.SituacaoNFe != "Cancelada")
                            from item in nota.Itens.Where(i => i.IdLavouraDeOrigem != null)
                            let sinal = nota.IsEntrada ? -1 : 1
                            select new { Lavoura = item.IdLavouraDeOrigem.Value, Valor = sinal * item.ValorTotal, Deducoes = sinal * (item.ValorIcms + item.ValorPis + item.ValorCofins) })
                .ToLookup(i => i.Lavoura);
            var balancos = new List<BalancoDeLavouraDBView>();
            foreach (var lavoura in lavouras.OrderBy(l => l.IdAnoAgricola).ThenBy(l => l.Nome))
            {
                var daSafra = romaneios.Where(r => r.IdAnoAgricola == lavoura.IdAnoAgricola && r.Safra == lavoura.Safra && r.IdCultura == lavoura.IdCultura).ToList();
                var areaDaSafra = lavouras.Where(l => l.IdAnoAgricola == lavoura.IdAnoAgricola && l.Safra == lavoura.Safra && l.IdCultura == lavoura.IdCultura).Sum(l => l.Area);
                // Harvest weight is shared by area: 60000 kg over plots of 100 and 50 ha gives the
                // 50 ha plot 20000. Null when there are no romaneios or the total area is 0.
                decimal? producao = daSafra.Any() && areaDaSafra > 0 ? decimal.Round(daSafra.Sum(r => r.PesoLiquidoFinal) * lavoura.Area / areaDaSafra, 2) : (decimal?)null;
                var variaveis = insumos[lavoura.Id].Sum();
                // Rounded per order before summing: 12.3456 per ha on 3 ha gives 37.04.
                var fixos = ordens.SelectMany(o => o.Lavouras.Where(l => l.IdLavoura == lavoura.Id).Select(l => decimal.Round(o.ValorPorHa * l.Area, 2))).Sum();
                var receitaBruta = vendidos[lavoura.Id].Sum(i => i.Valor);
                var deducoes = vendidos[lavoura.Id].Sum(i => i.Deducoes);
                balancos.Add(new BalancoDeLavouraDBView
                {
                    AnoAgricola = anos.TryGetValue(lavoura.IdAnoAgricola, out var ano) ? ano.Nome : null,
                    Safra = lavoura.Safra,
                    CodigoDoTalhao = lavoura.Nome,
                    NomeDaFazenda = fazendas.TryGetValue(lavoura.IdFazenda, out var fazenda) ? fazenda.Nome : null,
                    NomeDaCultura = culturas.TryGetValue(lavoura.IdCultura, out var cultura) ? cultura.Nome : null,
                    AreaDaLavoura = lavoura.Area,
                    ProducaoDaLavoura = producao,
                    Produtividade = producao != null && lavoura.Area > 0 ? decimal.Round(producao.Value / lavoura.Area, 2) : 0,
                    ReceitaBruta = receitaBruta,
                    DeducoesDasReceitas = deducoes,
                    ReceitaLiquida = receitaBruta - deducoes,
                    CustosVariaveis = variaveis,
                    CustosFixos = fixos,
                    CustoTotal = variaveis + fixos,
                    MargemDeContribuicao = receitaBruta - deducoes - variaveis,
                    MargemLiquida = receitaBruta - deducoes - variaveis - fixos
                });
            }
            return balancos;
        }
    }
}
