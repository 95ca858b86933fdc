/*
 * Looks up one packing house by Id, handing the call straight to the base repository's
 * ConsultaPorId with nothing added here.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Packing;

namespace DataAccess.Repository
{
    public class PackingHouseRepository : BasicRepository<PackingHouseBO>
    {
        public PackingHouseRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public PackingHouseBO Consulta(int id)
        {
            return ConsultaPorId(id);
        }
    }
}
