/*
 * Builds the sales invoices of one sales order, ordered by issue date, as anonymous rows boxed to
 * object.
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
    /// <summary>Vendas (notas fiscais de saída) de um pedido.</summary>
    public class VendasPorPedidoReader
    {
        private static List<T> Tabela<T>() => WorkingUnit.GetDb().Banco.Tabela<T>();

        /// <summary>
        /// Scans the customer table once for each invoice; yields null when no cadastro has the Id.
        /// </summary>
        private static string NomeDe(int id) => Tabela<ClienteFornecedorBO>().FirstOrDefault(c => c.Id == id)?.Nome;

        public List<object> ListaVendasPorPedido(FiltroDeVendasPorPedidoDTO filtro)
        {
            // Valor is the sum of the items' ValorLiquido, so an invoice without items gets 0.
            return Tabela<NotaFiscalDeSaidaBO>().Where(n => n.IdPedidoDeVenda == filtro.IdPedidoDeVenda)
                .OrderBy(n => n.DataDeEmissao)
                .Select(n => (object)new { n.Id, n.NumeroNotaFiscal, n.SerieNotaFiscal, n.DataDeEmissao, n.IdCliente, NomeDoCliente = NomeDe(n.IdCliente), Valor = n.Itens.Sum(i => i.ValorLiquido), n.SituacaoNFe })
                .ToList();
        }
    }
}
