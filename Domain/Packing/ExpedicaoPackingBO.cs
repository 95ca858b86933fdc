/*
 * Holds a packing-house shipment and refreshes it from its DTO. Atualiza overwrites every field
 * with the incoming values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;

namespace Domain.Packing
{
    public class ExpedicaoPackingBO : BasicBO
    {
        public int IdPackingHouse { get; set; }
        public DateTime Data { get; set; }
        public string Destinatario { get; set; }
        public string Placa { get; set; }
        public string Motorista { get; set; }
        public List<int> IdsPalletsDaProducao { get; set; } = new List<int>();

        public void Atualiza(ExpedicaoPackingDTO dto)
        {
            IdPackingHouse = dto.IdPackingHouse;
            Data = dto.Data;
            Destinatario = dto.Destinatario;
            Placa = dto.Placa;
            Motorista = dto.Motorista;
            // A null list becomes empty and repeated pallet ids collapse in first-seen order, so
            // [7, 3, 7] is stored as [7, 3].
            IdsPalletsDaProducao = (dto.IdsPalletsDaProducao ?? new List<int>()).Distinct().ToList();
        }
    }
}
