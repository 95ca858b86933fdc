/*
 * Reads packing machines, either all of them sorted by name or one by id. Both paths map through
 * ParaDTO, so they return the same fields.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Packing;

namespace DataAccess.Reader
{
    public class EmbaladeiraReader
    {
        public List<EmbaladeiraDTO> ListaEmbaladeiras()
        {
            return WorkingUnit.GetDb().Banco.Tabela<EmbaladeiraBO>().OrderBy(e => e.Nome).Select(ParaDTO).ToList();
        }

        /// <summary>A embaladeira, ou null.</summary>
        public EmbaladeiraDTO ConsultaEmbaladeira(int id)
        {
            // Returns null when no row has the id; if ids repeat, the first in table order wins.
            return WorkingUnit.GetDb().Banco.Tabela<EmbaladeiraBO>().Where(e => e.Id == id).Select(ParaDTO).FirstOrDefault();
        }

        /// <summary>
        /// Copies only the id, the name and the owning packing house id.
        /// </summary>
        private static EmbaladeiraDTO ParaDTO(EmbaladeiraBO embaladeira)
        {
            return new EmbaladeiraDTO { Id = embaladeira.Id, Nome = embaladeira.Nome, IdPackingHouse = embaladeira.IdPackingHouse };
        }
    }
}
