/*
 * Computes input costs per field plot for BI. Stock movements with the order-withdrawal origin are
 * summed per IdOrigem into a net value. Each non-cancelled service order then spreads each input's
 * net value over its plots by area, adding year, culture, farm, operation, stage and account names
 * from dictionaries loaded up front. ListaCustos returns only the rows, while
 * ListaCustosDasLavouras keeps each row paired with its plot Id.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataAccess.DBView;
using Domain.ContabilidadeGerencial;
using Domain.ControleAgricola;
using Domain.Estoques;

namespace DataAccess.Reader
{
    /// <summary>
    /// O custo dos insumos das ordens de serviço (não canceladas) em cada lavoura: o valor líquido das
    /// retiradas de cada insumo, rateado entre as lavouras da ordem pela área.
    /// </summary>
    public class BICustosAgricolasPorEtapaReader
    {
        public List<CustoAgricolaPorEtapaDBView> ListaCustos()
        {
            return ListaCustosDasLavouras().Select(c => c.Value).ToList();
        }

        /// <summary>Cada custo com o Id da sua lavoura.</summary>
        internal List<KeyValuePair<int, CustoAgricolaPorEtapaDBView>> ListaCustosDasLavouras()
        {
            var banco = WorkingUnit.GetDb().Banco;
            var lavouras = banco.Tabela<LavouraBO>().ToDictionary(l => l.Id);
            var fazendas = banco.Tabela<FazendaBO>().ToDictionary(f => f.Id);
            var culturas = banco.Tabela<CulturaBO>().ToDictionary(c => c.Id);
            var anos = banco.Tabela<AnoAgricolaBO>().ToDictionary(a => a.Id);
            var operacoes = banco.Tabela<OperacaoAgricolaBO>().ToDictionary(o => o.Id);
            var contas = banco.Tabela<ContaContabilBO>().ToDictionary(c => c.Id);
            var itens = banco.Tabela<ItemDeEstoqueBO>().ToDictionary(i => i.Id);
            // Outgoing movements add and entries subtract, so returns lower the cost. The IdOrigem
            // key is matched against the input's Id below, and an input with no movement gets no
            // row.
            var retiradas = banco.Tabela<MovimentoDeEstoqueBO>().Where(m => m.Origem == OrdemDeServicoBO.OrigemDasRetiradas)
                .GroupBy(m => m.IdOrigem).ToDictionary(g => g.Key, g => g.Sum(m => m.IsEntrada ? -m.Valor : m.Valor));
            var custos = new List<KeyValuePair<int, CustoAgricolaPorEtapaDBView>>();
            foreach (var ordem in banco.Tabela<OrdemDeServicoBO>().Where(o => o.Situacao != "Cancelada").OrderBy(o => o.Id))
            {
                // An order with no plots, or only zero-area plots, has areaTotal 0, and its inputs
                // are skipped before any division.
                var areaTotal = ordem.Lavouras.Sum(l => l.Area);
                operacoes.TryGetValue(ordem.IdOperacaoAgricola, out var operacao);
                // The account is looked up only when the operation exists and names one; otherwise
                // Classificacao and Conta stay null.
                var conta = operacao?.IdContaContabil != null && contas.TryGetValue(operacao.IdContaContabil.Value, out var c) ? c : null;
                foreach (var insumo in ordem.Insumos)
                {
                    if (!retiradas.TryGetValue(insumo.Id, out var valor) || areaTotal == 0)
                        continue;
                    foreach (var daOrdem in ordem.Lavouras)
                    {
                        // When the plot is not in LavouraBO, safra, culture and farm fall back to
                        // the order's own values, and Talhao is null.
                        lavouras.TryGetValue(daOrdem.IdLavoura, out var lavoura);
                        // Valor is the plot's share of the net value: 1000.00 over plots of 30 and
                        // 70 gives 300.00 and 700.00. Each share is rounded to two decimals on its
                        // own.
                        custos.Add(new KeyValuePair<int, CustoAgricolaPorEtapaDBView>(daOrdem.IdLavoura, new CustoAgricolaPorEtapaDBView
                        {
                            AnoAgricola = anos.TryGetValue(ordem.IdAnoAgricola, out var ano) ? ano.Nome : null,
                            Safra = lavoura?.Safra ?? ordem.Safra,
                            Cultura = culturas.TryGetValue(lavoura?.IdCultura ?? ordem.IdCultura, out var cultura) ? cultura.Nome : null,
                            Fazenda = fazendas.TryGetValue(lavoura?.IdFazenda ?? ordem.IdFazenda, out var fazenda) ? fazenda.Nome : null,
                            Talhao = lavoura?.Nome,
                            Area = daOrdem.Area,
                            Etapa = operacao?.Etapa,
                            Operacao = operacao?.Nome,
                            Classificacao = conta?.Classificacao,
                            Conta = conta?.Nome,
                            Insumo = itens.TryGetValue(insumo.IdItemDeEstoque, out var item) ? item.Nome : null,
                            Valor = decimal.Round(valor * daOrdem.Area / areaTotal, 2)
                        }));
                    }
                }
            }
            return custos;
        }
    }
}
