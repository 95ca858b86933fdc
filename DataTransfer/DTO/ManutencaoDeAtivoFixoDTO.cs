/*
 * Fixed-asset maintenance with a header and line items, each holding quantity, unit value and
 * total, while the header keeps its own ValorTotal. No code here ties any total to the quantities,
 * unit values or line sums; whoever fills the object sets each one.
 */
using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Manutenção de um item do imobilizado: tipo (Preventiva ou Corretiva), peças e serviços.</summary>
    public class ManutencaoDeAtivoFixoDTO
    {
        public int Id { get; set; }
        public int IdItemDeImobilizado { get; set; }
        public string NomeDoItemDeImobilizado { get; set; }
        public DateTime Data { get; set; }
        public string Tipo { get; set; }
        public string Descricao { get; set; }
        /// <summary>
        /// Starts as an empty list when the object is built with new.
        /// </summary>
        public List<ItemDTO> Itens { get; set; } = new List<ItemDTO>();
        public decimal ValorTotal { get; set; }

        public class ItemDTO
        {
            public int Id { get; set; }
            public string Descricao { get; set; }
            public decimal Quantidade { get; set; }
            public decimal ValorUnitario { get; set; }
            /// <summary>
            /// Stored as given, not computed from Quantidade times ValorUnitario here.
            /// </summary>
            public decimal ValorTotal { get; set; }
        }
    }
}
