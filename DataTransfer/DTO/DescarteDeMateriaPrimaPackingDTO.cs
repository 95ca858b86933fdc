using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Os descartes de matéria prima de uma ordem de produção, por motivo.</summary>
    public class DescarteDeMateriaPrimaPackingDTO
    {
        public int Id { get; set; }
        public int IdOrdemDeProducao { get; set; }
        public DateTime Data { get; set; }
        public List<Item> Itens { get; set; } = new List<Item>();

        public class Item
        {
            public int Id { get; set; }
            public string Motivo { get; set; }
            public decimal Quantidade { get; set; }
        }
    }
}
