/*
 * Grape shipment note header for one expedition with its pallet lines. TotalDeCaixas and
 * TotalDeQuilos are plain properties, not computed from Itens here, so they match the lines only
 * if the caller sets them that way.
 */
using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Nota de remessa de uva de uma expedição: um item por pallet e os totais.</summary>
    public class NotaDeRemessaDeUvaDTO
    {
        public int IdExpedicao { get; set; }
        public DateTime Data { get; set; }
        public string PackingHouse { get; set; }
        public string Destinatario { get; set; }
        public string Placa { get; set; }
        public string Motorista { get; set; }
        /// <summary>
        /// Starts empty when the object is built with new.
        /// </summary>
        public List<Item> Itens { get; set; } = new List<Item>();
        public int TotalDeCaixas { get; set; }
        public decimal TotalDeQuilos { get; set; }

        public class Item
        {
            public int NumeroDoPallet { get; set; }
            public string Produto { get; set; }
            public int Caixas { get; set; }
            /// <summary>
            /// Weight is decimal, while Caixas is a whole count.
            /// </summary>
            public decimal Quilos { get; set; }
        }
    }
}
