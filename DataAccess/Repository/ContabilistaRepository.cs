/*
 * Lists every accountant ordered by Id; the result is materialized with ToList before it is
 * returned.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.IRPF;

namespace DataAccess.Repository
{
    public class ContabilistaRepository : BasicRepository<ContabilistaBO>
    {
        public ContabilistaRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public IEnumerable<ContabilistaBO> ListaContabilistas()
        {
            return Linhas.OrderBy(c => c.Id).ToList();
        }
    }
}
