/*
 * Gathers the installments of one month from outgoing invoices and CT-es that are not cancelled.
 * Both sources are merged into one anonymous shape, only those due inside the month are kept, and
 * the result is sorted by due date. Customer names are looked up per row in the final projection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Vendas;

namespace DataAccess.Reader
{
    /// <summary>Faturas (duplicatas) de um mês.</summary>
    public class FaturasReader
    {
        /// <summary>
        /// Shorthand for reading a whole table from the current unit of work.
        /// </summary>
        private static List<T> Tabela<T>() => WorkingUnit.GetDb().Banco.Tabela<T>();

        /// <summary>
        /// Scans the client/supplier table on each call; an unknown id gives a null name.
        /// </summary>
        private static string NomeDe(int id) => Tabela<ClienteFornecedorBO>().FirstOrDefault(c => c.Id == id)?.Nome;

        /// <summary>As duplicatas das notas de saída e dos CT-es (não cancelados) que vencem no mês.</summary>
        public List<object> ListaFaturas(int ano, int mes)
        {
            // Half-open month range: from the 1st at midnight up to, but not including, the 1st of
            // the next month. AddMonths rolls mes 12 over into the next year, and an invalid mes
            // makes the constructor throw.
            var inicio = new DateTime(ano, mes, 1);
            var fim = inicio.AddMonths(1);
            // Both projections use the same property names and types, which lets Concat join them
            // as one anonymous type. The invoice number is turned into text so it matches the CT-e
            // number.
            var dasNotas = Tabela<NotaFiscalDeSaidaBO>().Where(n => n.SituacaoNFe != "Cancelada")
                .SelectMany(n => n.Duplicatas.Select(d => new { Documento = "NF-e", IdDocumento = n.Id, Numero = n.NumeroNotaFiscal.ToString(), IdCliente = n.IdCliente, Parcela = d.NumeroParcela, Vencimento = d.DataVencimento, Valor = d.ValorPrincipal }));
            // A CT-e without billing becomes an empty list, so it adds no rows instead of
            // throwing.
            var dosCTes = Tabela<CTeBO>().Where(c => c.Situacao != "Cancelado")
                .SelectMany(c => (c.Cobranca?.Duplicatas ?? new List<CTeBO.DuplicataBO>()).Select(d => new { Documento = "CT-e", IdDocumento = c.Id, Numero = c.Identificacao.NumeroDoCTe, IdCliente = c.IdTomador, Parcela = d.NumeroDaParcela, Vencimento = d.DataDeVencimento, Valor = d.Valor }));
            // The date filter runs after the merge, so both sources use the same range. Rows are
            // boxed as object because the anonymous type cannot be named in the return type.
            return dasNotas.Concat(dosCTes).Where(f => f.Vencimento >= inicio && f.Vencimento < fim).OrderBy(f => f.Vencimento)
                .Select(f => (object)new { f.Documento, f.IdDocumento, f.Numero, f.Parcela, f.Vencimento, f.Valor, f.IdCliente, NomeDoCliente = NomeDe(f.IdCliente) })
                .ToList();
        }
    }
}
