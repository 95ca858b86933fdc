/*
 * Builds LCDPR lines for one company from IRPF entries in the period. An entry qualifies when its
 * rural property belongs to the company or is exploited by it on the entry date. Lines follow date
 * and then id order, each with the running balance after it. Accounts, properties and accounting
 * entries are preloaded into dictionaries for the lookups, and the totals are set after the loop.
 */
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.IRPF;

namespace DataAccess.Reader
{
    public class LCDPRLayoutAlterDataReader
    {
        /// <summary>
        /// Os lançamentos do IRPF do período em imóveis da empresa ou explorados por ela na data, por data,
        /// com o saldo acumulado no período após cada um.
        /// </summary>
        public LCDPRDTO Lista(FiltroDoLCDPRDTO filtro)
        {
            var banco = WorkingUnit.GetDb().Banco;
            var contas = banco.Tabela<ContaIRPFBO>().ToDictionary(c => c.Id);
            var imoveis = banco.Tabela<ImovelRuralBO>().ToDictionary(i => i.Id);
            var contabeis = banco.Tabela<LancamentoContabilBO>().ToDictionary(l => l.Id);
            var lcdpr = new LCDPRDTO();
            // The running balance starts at zero for the period and carries nothing from earlier
            // entries.
            var saldo = 0m;
            var lancamentos = banco.Tabela<LancamentoIRPFBO>()
                .Where(l => l.DataReferencia.Date >= filtro.DataInicial.Date && l.DataReferencia.Date <= filtro.DataFinal.Date)
                .Where(l => l.IdImovelRural != null && imoveis.ContainsKey(l.IdImovelRural.Value))
                .Where(l => imoveis[l.IdImovelRural.Value].IsPertenceA(filtro.IdEmpresa) || imoveis[l.IdImovelRural.Value].IsExploradoPor(filtro.IdEmpresa, l.DataReferencia))
                .OrderBy(l => l.DataReferencia).ThenBy(l => l.Id);
            foreach (var lancamento in lancamentos)
            {
                // Entries of +1000 then -1500 give a saldo of -500, so that line shows SaldoFinal
                // 500 with NaturezaDoSaldo "N". A zero or positive balance shows "P".
                saldo += lancamento.ValorEntrada - lancamento.ValorSaida;
                lcdpr.Linhas.Add(new LCDPRDTO.LinhaDTO
                {
                    Data = lancamento.DataReferencia.Date,
                    CodigoDoImovel = imoveis[lancamento.IdImovelRural.Value].Codigo,
                    NumeroDoDocumento = contabeis.TryGetValue(lancamento.IdLancamentoContabil, out var contabil) ? contabil.NumeroDocumento : null,
                    Historico = lancamento.Historico,
                    TipoDeLancamento = contas.TryGetValue(lancamento.IdContaIRPF, out var conta) && conta.IsReceita ? 1 : 2,
                    ValorEntrada = lancamento.ValorEntrada,
                    ValorSaida = lancamento.ValorSaida,
                    SaldoFinal = System.Math.Abs(saldo),
                    NaturezaDoSaldo = saldo < 0 ? "N" : "P"
                });
            }
            // The totals sum the kept lines, so they cover the same entries as the running
            // balance.
            lcdpr.TotalDeEntradas = lcdpr.Linhas.Sum(l => l.ValorEntrada);
            lcdpr.TotalDeSaidas = lcdpr.Linhas.Sum(l => l.ValorSaida);
            // Unlike the lines' SaldoFinal, the overall balance keeps its sign.
            lcdpr.SaldoFinal = saldo;
            return lcdpr;
        }
    }
}
