/*
 * Lists and deletes storage costs by sets of Ids.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Graos;

namespace DataAccess.Repository
{
    public class CustoDeArmazenagemRepository : BasicRepository<CustoDeArmazenagemBO>
    {
        public CustoDeArmazenagemRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public List<CustoDeArmazenagemBO> ListaCustos(IEnumerable<int> ids)
        {
            // Ids not in the table are ignored. An empty ids yields an empty list here, and
            // removes nothing in ExcluiCustos.
            return Linhas.Where(c => ids.Contains(c.Id)).ToList();
        }

        public void ExcluiCustos(IEnumerable<int> ids)
        {
            Tabela.RemoveAll(c => ids.Contains(c.Id));
        }
    }
}
