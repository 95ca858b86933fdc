/*
 * Saves packing raw-material discards together with their items, and gives new items their Ids
 * here once the discard is included.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Packing;

namespace DataAccess.Repository
{
    /// <summary>Descartes gravados inteiros, com os seus itens.</summary>
    public class DescarteDeMateriaPrimaPackingRepository : BasicRepository<DescarteDeMateriaPrimaPackingBO>
    {
        public DescarteDeMateriaPrimaPackingRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public DescarteDeMateriaPrimaPackingBO ConsultaDescarte(int idDescarte)
        {
            return ConsultaPorId(idDescarte);
        }

        /// <summary>Inclui o descarte e dá Id aos itens novos.</summary>
        public void SalvaDescarte(DescarteDeMateriaPrimaPackingBO descarte)
        {
            Inclui(descarte);
            // Computed after Inclui, over the items of every discard in Tabela. DefaultIfEmpty
            // makes the value 0 when there are no items, so the first item gets 1.
            var ultimoId = Tabela.SelectMany(d => d.Itens).Select(i => i.Id).DefaultIfEmpty().Max();
            // Items that already have an Id keep it; new ones count up from the maximum. With
            // items 3 and 7 stored, two new items get 8 and 9.
            foreach (var item in descarte.Itens.Where(i => i.Id == 0))
                item.Id = ++ultimoId;
        }
    }
}
