/*
 * Lists income tax accounts ordered by Codigo, using the rows the BasicRepository base exposes.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.IRPF;

namespace DataAccess.Repository
{
    public class ContaIRPFRepository : BasicRepository<ContaIRPFBO>
    {
        public ContaIRPFRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public List<ContaIRPFBO> ListaContas()
        {
            return Linhas.OrderBy(c => c.Codigo).ToList();
        }
    }
}
