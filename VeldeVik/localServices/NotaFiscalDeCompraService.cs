/*
 * Finds the purchase-order item that an invoice item refers to, comparing each order item's Id
 * with the invoice item's IdItemDeOrdemDeCompra, using a repository supplied at construction.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataAccess.Reader;
using DataTransfer.DTO;
using Domain.Compras;
using Domain.ContabilidadeGerencial;
using Domain.Estoques;
using Domain.interfaces;
using Constants.VO;
using Domain.Imobilizado;
using Infra.TypeExtension;

namespace VeldeVik.localServices
{
    public class NotaFiscalDeCompraService
    {
        private readonly IRepositorio repositorio;

        public NotaFiscalDeCompraService(IRepositorio repositorio)
        {
            this.repositorio = repositorio;
        }

        /// <summary>
        /// Scans the orders in sequence and returns the first match, so if two orders hold an item
        /// with that Id the earlier order wins; an empty list or no match gives null.
        /// </summary>
        private OrdemDeCompraBO.ItemBO obtemItemDeOrdem(IEnumerable<OrdemDeCompraBO> ordens, NotaFiscalDeCompraBO.Item itemDeNota)
        {
            foreach (OrdemDeCompraBO ordem in ordens)
            {
                OrdemDeCompraBO.ItemBO itemDeOrdem = ordem.Itens.FirstOrDefault(i => i.Id == itemDeNota.IdItemDeOrdemDeCompra);

                if (itemDeOrdem != null)
                    return itemDeOrdem;
            }

            return null;
        }
    }
}
