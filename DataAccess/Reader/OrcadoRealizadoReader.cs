/*
 * Compares budgeted and actual amounts per accounting account and calendar month for a set of
 * budgets. It covers every account with an allotment in any selected budget, sorted by
 * classification. For each such account, the allotments are added by month into ValorOrcado. For
 * each budget, the account's postings dated in that budget's period are added by month into
 * ValorRealizado, as debit minus credit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.ContabilidadeGerencial;
using Domain.Gerenciais;

namespace DataAccess.Reader
{
    public class OrcadoRealizadoReader
    {
        /// <summary>
        /// Por conta contábil orçada e mês do calendário: o orçado (soma das verbas dos orçamentos) e o
        /// realizado (débitos − créditos dos lançamentos da conta com data de referência no mês e no
        /// período do orçamento; regime de competência).
        /// </summary>
        public OrcadoRealizadoDTO ConsultaOrcadoRealizado(List<int> idsOrcamentos, string regime)
        {
            var banco = WorkingUnit.GetDb().Banco;
            // Ids that match no budget are ignored; an empty list gives a result with no Verbas.
            var orcamentos = banco.Tabela<OrcamentoBO>().Where(o => idsOrcamentos.Contains(o.Id)).ToList();
            var contas = banco.Tabela<ContaContabilBO>().ToDictionary(c => c.Id);
            var resultado = new OrcadoRealizadoDTO();
            // An account missing from the dictionary sorts with an empty classification, ahead of
            // the registered ones.
            foreach (var idConta in orcamentos.SelectMany(o => o.Verbas).Select(v => v.IdContaContabil).Distinct().OrderBy(id => contas.TryGetValue(id, out var c) ? c.Classificacao : ""))
            {
                // The description is "classification - name", or just the Id as text when the
                // account is not registered.
                var verba = new OrcadoRealizadoDTO.Verba { IdConta = idConta, DescricaoDaConta = contas.TryGetValue(idConta, out var conta) ? conta.Classificacao + " - " + conta.Nome : idConta.ToString() };
                foreach (var orcamento in orcamentos)
                {
                    foreach (var valor in orcamento.Verbas.Where(v => v.IdContaContabil == idConta))
                        verba.Define("ValorOrcado", valor.Mes.Month, verba.Valor("ValorOrcado", valor.Mes.Month) + valor.Valor);
                    // This sum runs once per budget, so a posting dated within the periods of two
                    // selected budgets is added to its month once for each of them.
                    var partidas = from l in banco.Tabela<LancamentoContabilBO>()
                                   let data = l.DataReferencia ?? DateTime.MinValue
                                   where data.Date >= orcamento.DataInicial.Date && data.Date <= orcamento.DataFinal.Date
                                   from p in l.Partidas
                                   where p.IdContaContabil == idConta
                                   select new { data.Month, Valor = p.ValorDebito - p.ValorCredito };
                    foreach (var partida in partidas)
                        verba.Define("ValorRealizado", partida.Month, verba.Valor("ValorRealizado", partida.Month) + partida.Valor);
                }
                resultado.Verbas.Add(verba);
            }
            return resultado;
        }
    }
}
