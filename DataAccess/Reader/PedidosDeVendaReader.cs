/*
 * Lists sales orders that match the filter as anonymous objects. Each object carries the client
 * name, the sum of item totals and whether an outgoing invoice already refers to the order. Filter
 * fields left null impose no restriction.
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
    /// <summary>Pedidos de venda a transformar em notas fiscais de serviço.</summary>
    public class PedidosDeVendaReader
    {
        private static List<T> Tabela<T>() => WorkingUnit.GetDb().Banco.Tabela<T>();

        /// <summary>
        /// Returns null when no client or supplier has the id. It runs a separate table search for
        /// every listed order.
        /// </summary>
        private static string NomeDe(int id) => Tabela<ClienteFornecedorBO>().FirstOrDefault(c => c.Id == id)?.Nome;

        /// <summary>Os pedidos do filtro; sem IncluirFaturados, só os que nenhuma nota fiscal faturou.</summary>
        public List<object> ListaPedidosDeVenda(FiltroDePedidosDeVendaDTO filtro)
        {
            // Holds the ids of orders referred to by any outgoing invoice. It is read once and
            // used both to exclude orders and to set IsFaturado.
            var faturados = Tabela<NotaFiscalDeSaidaBO>().Where(n => n.IdPedidoDeVenda != null).Select(n => n.IdPedidoDeVenda.Value).ToList();
            // The final bound is midnight after DataFinal, exclusive, so the whole last day
            // counts. DataInicial is compared with its time as given. Rows are ordered by date and
            // then number.
            return Tabela<PedidoDeVendaBO>()
                .Where(p => (filtro.IdEmpresa == null || p.IdEmpresa == filtro.IdEmpresa) && (filtro.IdCliente == null || p.IdCliente == filtro.IdCliente)
                            && (filtro.DataInicial == null || p.Data >= filtro.DataInicial) && (filtro.DataFinal == null || p.Data < filtro.DataFinal.Value.Date.AddDays(1))
                            && (filtro.IncluirFaturados || !faturados.Contains(p.Id)))
                .OrderBy(p => p.Data).ThenBy(p => p.Numero)
                .Select(p => (object)new { p.Id, p.IdEmpresa, p.Numero, p.Data, p.IdCliente, NomeDoCliente = NomeDe(p.IdCliente), Valor = p.Itens.Sum(i => i.ValorTotal), IsFaturado = faturados.Contains(p.Id) })
                .ToList();
        }
    }
}
