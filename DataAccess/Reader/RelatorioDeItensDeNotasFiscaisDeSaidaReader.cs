/*
 * Lists the line items of outgoing invoices as anonymous objects, one per item. Each row carries
 * the invoice header, the customer's name and the item's tax and value breakdown. Invoices are
 * filtered by company, customer and issue date, and items by stock item.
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
    /// <summary>Relatório dos itens das notas fiscais de saída.</summary>
    public class RelatorioDeItensDeNotasFiscaisDeSaidaReader
    {
        /// <summary>
        /// Each call reads the table afresh from the current working unit's database.
        /// </summary>
        private static List<T> Tabela<T>() => WorkingUnit.GetDb().Banco.Tabela<T>();

        /// <summary>
        /// Scans the customer and supplier table for the id and returns null when none matches; it
        /// runs once per output row.
        /// </summary>
        private static string NomeDe(int id) => Tabela<ClienteFornecedorBO>().FirstOrDefault(c => c.Id == id)?.Nome;

        /// <summary>Os itens das notas do filtro (canceladas fora), com a nota, o cliente e os valores.</summary>
        public List<object> QueryRelatorioCompleto(FiltroDoRelatorioDeItensDeNotasFiscaisDeSaidaDTO filtro)
        {
            // Cancelled invoices are dropped by an exact match on the string "Cancelada". The
            // upper bound is the start of the day after DataFinal, so the whole final day counts:
            // DataFinal 31/03 14:00 admits everything up to 31/03 23:59:59. The start bound keeps
            // its time. An invoice with no matching item produces no row.
            return Tabela<NotaFiscalDeSaidaBO>()
                .Where(n => n.SituacaoNFe != "Cancelada" && (filtro.IdEmpresa == null || n.IdEmpresa == filtro.IdEmpresa) && (filtro.IdCliente == null || n.IdCliente == filtro.IdCliente)
                            && (filtro.DataInicial == null || n.DataDeEmissao >= filtro.DataInicial) && (filtro.DataFinal == null || n.DataDeEmissao < filtro.DataFinal.Value.Date.AddDays(1)))
                .OrderBy(n => n.DataDeEmissao).ThenBy(n => n.NumeroNotaFiscal)
                .SelectMany(n => n.Itens.Where(i => filtro.IdItemDeEstoque == null || i.IdItem == filtro.IdItemDeEstoque)
                    .Select(i => (object)new { IdNota = n.Id, n.NumeroNotaFiscal, n.SerieNotaFiscal, n.DataDeEmissao, n.IdCliente, NomeDoCliente = NomeDe(n.IdCliente), i.IdItem, i.Especificacoes, i.CfopSaida, i.Quantidade, i.ValorUnitario, i.ValorTotal, i.ValorDesconto, i.ValorIcms, i.ValorIpi, i.ValorPis, i.ValorCofins, i.ValorLiquido }))
                .ToList();
        }
    }
}
