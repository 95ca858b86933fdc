/*
 * Holds one shipment leaving a packing house: the recipient, truck plate and driver, with the
 * loaded production pallets listed only by their Ids.
 */
using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Expedição: os pallets que saem do packing house numa carga.</summary>
    public class ExpedicaoPackingDTO
    {
        public int Id { get; set; }
        public int IdPackingHouse { get; set; }
        public DateTime Data { get; set; }
        public string Destinatario { get; set; }
        public string Placa { get; set; }
        public string Motorista { get; set; }
        /// <summary>
        /// Starts as an empty list, so pallet Ids can be added without a null check.
        /// </summary>
        public List<int> IdsPalletsDaProducao { get; set; } = new List<int>();
    }
}
