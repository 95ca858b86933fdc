/*
 * Returns the raw-material discard of a packing production order with its items (reason and
 * quantity), or null when the order has none.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Packing;

namespace DataAccess.Reader
{
    public class DescarteDeMateriaPrimaPackingReader
    {
        /// <summary>O descarte da ordem de produção, com os seus itens; null quando não há.</summary>
        public DescarteDeMateriaPrimaPackingDTO ConsultaDescarte(int idOrdem)
        {
            // Sorting by id before FirstOrDefault picks the lowest-id discard when an order has
            // several. Select is lazy, so only that record is projected.
            return WorkingUnit.GetDb().Banco.Tabela<DescarteDeMateriaPrimaPackingBO>().Where(d => d.IdOrdemDeProducao == idOrdem).OrderBy(d => d.Id).Select(d => new DescarteDeMateriaPrimaPackingDTO
            {
                Id = d.Id,
                IdOrdemDeProducao = d.IdOrdemDeProducao,
                Data = d.Data,
                Itens = d.Itens.Select(i => new DescarteDeMateriaPrimaPackingDTO.Item { Id = i.Id, Motivo = i.Motivo, Quantidade = i.Quantidade }).ToList()
            }).FirstOrDefault();
        }
    }
}
