/*
 * Lists sales in a date range: outgoing invoices that are neither returns nor cancelled, ordered
 * by issue date and number. Each sale is an anonymous object with the customer's name and its
 * items' summed quantity and net value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Constants.VO;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Vendas;

namespace DataAccess.Reader
{
    /// <summary>Vendas do período.</summary>
    public class RelatorioDeVendasReader
    {
        private static List<T> Tabela<T>() => WorkingUnit.GetDb().Banco.Tabela<T>();

        /// <summary>
        /// Scans the customer and supplier table once per invoice and returns null for an unknown
        /// id.
        /// </summary>
        private static string NomeDe(int id) => Tabela<ClienteFornecedorBO>().FirstOrDefault(c => c.Id == id)?.Nome;

        /// <summary>As vendas (notas de saída que não são devolução nem canceladas) emitidas no período, dias inclusive.</summary>
        public List<object> Consulta(DateTime dataInicial, DateTime dataFinal)
        {
            // Both bounds drop the time, so dataFinal 31/03 15:00 admits every invoice before
            // 01/04 00:00. An invoice with no items shows a quantity and value of 0.
            return Tabela<NotaFiscalDeSaidaBO>()
                .Where(n => n.TipoDeNotaFiscal == TipoDeNotaFiscalVO.Saida.Id && !n.IsDevolucao && n.SituacaoNFe != "Cancelada" && n.DataDeEmissao >= dataInicial.Date && n.DataDeEmissao < dataFinal.Date.AddDays(1))
                .OrderBy(n => n.DataDeEmissao).ThenBy(n => n.NumeroNotaFiscal)
                .Select(n => (object)new { n.Id, n.IdEmpresa, n.NumeroNotaFiscal, n.SerieNotaFiscal, n.DataDeEmissao, n.IdCliente, NomeDoCliente = NomeDe(n.IdCliente), Quantidade = n.Itens.Sum(i => i.Quantidade), Valor = n.Itens.Sum(i => i.ValorLiquido) })
                .ToList();
        }
    }
}
