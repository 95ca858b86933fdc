/*
 * Purchase orders, read by Id, by one of their line Ids, or by a linked purchase invoice or fixed
 * asset item. Salva gives new lines Ids above every line Id stored or carried by the order, then
 * calls Inclui.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Compras;

namespace DataAccess.Repository
{
    public class OrdemDeCompraRepository : BasicRepository<OrdemDeCompraBO>
    {
        public OrdemDeCompraRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public OrdemDeCompraBO Consulta(int idOrdem)
        {
            return ConsultaPorId(idOrdem);
        }

        public OrdemDeCompraBO ConsultaOrdemPeloIdDoItem(int idItemDaOrdem)
        {
            // Searches lines across Tabela and passes the order found, or null, to Associa.
            return Associa(Tabela.FirstOrDefault(o => o.Itens.Any(i => i.Id == idItemDaOrdem)));
        }

        public List<OrdemDeCompraBO> ListaOrdens(List<int> ids)
        {
            return Linhas.Where(o => ids.Contains(o.Id)).ToList();
        }

        /// <summary>As ordens cujos itens os itens da nota atendem.</summary>
        public List<OrdemDeCompraBO> ListaOrdensRelacionadasANotaFiscalDeCompra(int idNota)
        {
            // Reads the invoice table directly through WorkingUnit. A missing invoice leaves the
            // Id list empty, so no order is returned.
            var nota = WorkingUnit.GetDb().Banco.Tabela<NotaFiscalDeCompraBO>().FirstOrDefault(n => n.Id == idNota);
            // Only invoice lines linked to an order line supply Ids.
            var idsItens = nota == null ? new List<int>() : nota.Itens.Where(i => i.IdItemDeOrdemDeCompra != null).Select(i => i.IdItemDeOrdemDeCompra.Value).ToList();
            return Linhas.Where(o => o.Itens.Any(i => idsItens.Contains(i.Id))).ToList();
        }

        public List<OrdemDeCompraBO> ListaOrdensRelacionadasAoItemdeImobilizado(int idItemDeImobilizado)
        {
            return Linhas.Where(o => o.Itens.Any(i => i.IdItemDeImobilizado == idItemDeImobilizado)).ToList();
        }

        /// <summary>Inclui ou substitui a ordem; os itens novos recebem Ids únicos entre todas as ordens.</summary>
        public void Salva(OrdemDeCompraBO ordem)
        {
            // Largest line Id over all stored orders, or 0 when there are none.
            var proximo = Tabela.SelectMany(o => o.Itens).Select(i => i.Id).DefaultIfEmpty(0).Max();
            proximo = System.Math.Max(proximo, ordem.Itens.Select(i => i.Id).DefaultIfEmpty(0).Max());
            foreach (var item in ordem.Itens.Where(i => i.Id == 0))
                item.Id = ++proximo;
            Inclui(ordem);
        }
    }
}
