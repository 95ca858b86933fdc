/*
 * Lists the raw-material discards of one production order on a date, one item per reason. Atualiza
 * copies the header and rebuilds the item list, with no checks on quantities or reasons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;

namespace Domain.Packing
{
    /// <summary>Os descartes de matéria prima de uma ordem de produção, um item por motivo.</summary>
    public class DescarteDeMateriaPrimaPackingBO : BasicBO
    {
        public int IdOrdemDeProducao { get; set; }
        public DateTime Data { get; set; }
        public List<Item> Itens { get; set; } = new List<Item>();

        public void Atualiza(DescarteDeMateriaPrimaPackingDTO dto)
        {
            IdOrdemDeProducao = dto.IdOrdemDeProducao;
            Data = dto.Data;
            // A null list becomes empty, and the whole list is replaced, so items left out of the
            // DTO are dropped; ids are kept from the DTO.
            Itens = (dto.Itens ?? new List<DescarteDeMateriaPrimaPackingDTO.Item>())
                .Select(i => new Item { Id = i.Id, Motivo = i.Motivo, Quantidade = i.Quantidade })
                .ToList();
        }

        public class Item
        {
            public int Id { get; set; }
            public string Motivo { get; set; }
            public decimal Quantidade { get; set; }
        }
    }
}
