/*
 * Handles purchase deliveries: they are listed by purchase order, removed by purchase invoice and
 * saved in batches.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Compras;

namespace DataAccess.Repository
{
    public class EntregaDeCompraRepository : BasicRepository<EntregaDeCompraBO>
    {
        public EntregaDeCompraRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public List<EntregaDeCompraBO> ListaEntregasDaOrdem(int idOrdem)
        {
            return Linhas.Where(e => e.IdOrdemDeCompra == idOrdem).ToList();
        }

        public void ExcluiEntregasDaNota(int idNota)
        {
            // Deletes every delivery tied to the invoice at once, whatever its purchase order;
            // when none match, nothing is removed.
            Tabela.RemoveAll(e => e.IdNotaFiscalDeCompra == idNota);
        }

        public void Salva(List<EntregaDeCompraBO> entregas)
        {
            foreach (var entrega in entregas)
                Inclui(entrega);
        }
    }
}
