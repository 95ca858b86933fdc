/*
 * Returns one packing shipment by id, with destination, vehicle plate, driver and the ids of the
 * production pallets it carries, or null when absent.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Packing;

namespace DataAccess.Reader
{
    public class ExpedicaoPackingReader
    {
        /// <summary>A expedição, ou null.</summary>
        public ExpedicaoPackingDTO ConsultaExpedicao(int idExpedicao)
        {
            // ToList builds a new list, so the DTO's pallet ids are separate from the record's
            // collection.
            return WorkingUnit.GetDb().Banco.Tabela<ExpedicaoPackingBO>().Where(e => e.Id == idExpedicao).Select(e => new ExpedicaoPackingDTO
            {
                Id = e.Id,
                IdPackingHouse = e.IdPackingHouse,
                Data = e.Data,
                Destinatario = e.Destinatario,
                Placa = e.Placa,
                Motorista = e.Motorista,
                IdsPalletsDaProducao = e.IdsPalletsDaProducao.ToList()
            }).FirstOrDefault();
        }
    }
}
