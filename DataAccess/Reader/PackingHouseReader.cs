/*
 * Reads packing houses as DTOs carrying id, name and storage location id. The sorted list and the
 * single lookup share the ParaDTO mapping.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Packing;

namespace DataAccess.Reader
{
    public class PackingHouseReader
    {
        public List<PackingHouseDTO> ListaPackingHouses()
        {
            return WorkingUnit.GetDb().Banco.Tabela<PackingHouseBO>().OrderBy(p => p.Nome).Select(ParaDTO).ToList();
        }

        /// <summary>O packing house, ou null.</summary>
        public PackingHouseDTO ConsultaPacking(int idPacking)
        {
            // FirstOrDefault yields null when no packing house has the id.
            return WorkingUnit.GetDb().Banco.Tabela<PackingHouseBO>().Where(p => p.Id == idPacking).Select(ParaDTO).FirstOrDefault();
        }

        /// <summary>
        /// Copies only the three fields; other entity data is not exposed.
        /// </summary>
        private static PackingHouseDTO ParaDTO(PackingHouseBO packing)
        {
            return new PackingHouseDTO { Id = packing.Id, Nome = packing.Nome, IdLocalDeArmazenagem = packing.IdLocalDeArmazenagem };
        }
    }
}
