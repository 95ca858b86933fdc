/*
 * Flattens accounting entries into BI rows, one per partida, ordered by reference date and then
 * entry Id. Both public methods build the full list through Lista and then apply their filter to
 * the finished rows, so the period version still reads and maps every entry. Related names come
 * from dictionaries loaded once, and the agricultural year is found by date range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataAccess.DBView;
using Domain.ContabilidadeGerencial;

namespace DataAccess.Reader
{
    /// <summary>Os lançamentos contábeis para BI: uma linha por partida.</summary>
    public class BILancamentoContabilReader
    {
        public List<BILancamentoContabilDBView> ListaLancamentos()
        {
            // Passes a filter that keeps every row.
            return Lista(l => true);
        }

        /// <summary>Os lançamentos com data de referência no período (dias inteiros).</summary>
        public IEnumerable<BILancamentoContabilDBView> ListaLancamentos(DateTime inicio, DateTime fim)
        {
            // Compares the row's DataReferencia, which is DateTime.MinValue for entries without a
            // date, so those entries fall only in a period starting at that minimum. Time of day
            // is dropped on both ends, which makes the end date inclusive.
            return Lista(l => l.DataReferencia.Date >= inicio.Date && l.DataReferencia.Date <= fim.Date);
        }

        private List<BILancamentoContabilDBView> Lista(Func<BILancamentoContabilDBView, bool> filtro)
        {
            var banco = WorkingUnit.GetDb().Banco;
            var empresas = banco.Tabela<EmpresaBO>().ToDictionary(e => e.Id);
            var clifor = banco.Tabela<ClienteFornecedorBO>().ToDictionary(f => f.Id);
            var contas = banco.Tabela<ContaContabilBO>().ToDictionary(c => c.Id);
            var centros = banco.Tabela<CentroDeCustoBO>().ToDictionary(c => c.Id);
            var unidades = banco.Tabela<UnidadeDeNegocioBO>().ToDictionary(u => u.Id);
            // Kept as the table rather than a dictionary because each row scans it for the first
            // year whose DataInicial to DataFinal range holds the row's date. A date in no year
            // leaves AnoAgricola null.
            var anos = banco.Tabela<AnoAgricolaBO>();
            return (from l in banco.Tabela<LancamentoContabilBO>()
                    from p in l.Partidas
                    let data = l.DataReferencia ?? DateTime.MinValue
                    let empresa = l.IdEmpresa != null && empresas.TryGetValue(l.IdEmpresa.Value, out var e) ? e : null
                    let conta = contas.TryGetValue(p.IdContaContabil, out var c) ? c : null
                    let cf = p.IdClienteFornecedor != null && clifor.TryGetValue(p.IdClienteFornecedor.Value, out var f) ? f : null
                    orderby data, l.Id
                    select new BILancamentoContabilDBView
                    {
                        // ValorTotal is debit minus credit: a partida with 150 debit and 0 credit
                        // gives 150, and one with 0 debit and 40 credit gives -40.
                        IdLancamento = l.Id,
                        DataReferencia = data,
                        Historico = l.Historico,
                        NumeroDocumento = l.NumeroDocumento,
                        Origem = l.Origem,
                        IdOrigem = l.IdOrigem,
                        RazaoSocialEmpresa = empresa?.RazaoSocial,
                        NomeFantasiaEmpresa = empresa?.Nome,
                        AnoAgricola = anos.FirstOrDefault(a => a.DataInicial <= data.Date && data.Date <= a.DataFinal)?.Nome,
                        Classificacao = conta?.Classificacao,
                        ContaContabil = conta?.Nome,
                        CodigoReduzido = conta?.CodigoReduzido,
                        RazaoSocialClifor = cf?.Nome,
                        NomeFantasiaClifor = cf?.NomeFantasia,
                        UnidadeDeNegocio = p.IdUnidadeDeNegocio != null && unidades.TryGetValue(p.IdUnidadeDeNegocio.Value, out var u) ? u.Nome : null,
                        CentroDeCusto = p.IdCentroDeCusto != null && centros.TryGetValue(p.IdCentroDeCusto.Value, out var cc) ? cc.Nome : null,
                        ValorDebito = p.ValorDebito,
                        ValorCredito = p.ValorCredito,
                        ValorTotal = p.ValorDebito - p.ValorCredito
                    }).Where(filtro).ToList();
        }
    }
}
