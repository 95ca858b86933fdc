/*
 * Looks up a sales order either by id or by company plus order number. It returns the entity
 * itself, or null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Vendas;

namespace DataAccess.Reader
{
    /// <summary>Um pedido de venda, com o endereço de entrega.</summary>
    public class PedidoDeVendaReader
    {
        /// <summary>
        /// Shorthand for the current database's table of T, used by both lookups.
        /// </summary>
        private static List<T> Tabela<T>() => WorkingUnit.GetDb().Banco.Tabela<T>();

        public PedidoDeVendaBO ConsultaPedido(int idPedido)
        {
            return Tabela<PedidoDeVendaBO>().FirstOrDefault(p => p.Id == idPedido);
        }

        public PedidoDeVendaBO ConsultaPedido(int idEmpresa, string numeroDoPedido)
        {
            // The order number is compared with ordinary string equality, so case and spacing must
            // match exactly.
            return Tabela<PedidoDeVendaBO>().FirstOrDefault(p => p.IdEmpresa == idEmpresa && p.Numero == numeroDoPedido);
        }
    }
}
