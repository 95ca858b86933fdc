/*
 * Gets, saves, lists and deletes packing machines, delegating each call to the BasicRepository
 * base.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Packing;

namespace DataAccess.Repository
{
    public class EmbaladeiraRepository : BasicRepository<EmbaladeiraBO>
    {
        public EmbaladeiraRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public EmbaladeiraBO ConsultaEmbaladeira(int id)
        {
            return ConsultaPorId(id);
        }

        public void SalvaEmbaladeira(EmbaladeiraBO embaladeira)
        {
            Inclui(embaladeira);
        }

        public List<EmbaladeiraBO> ListaEmbaladeiras(List<int> ids)
        {
            // Ids missing from the table are skipped, and the list follows table order rather than
            // the order of ids.
            return Linhas.Where(e => ids.Contains(e.Id)).ToList();
        }

        public void ExcluiEmbaladeira(int id)
        {
            Remove(id);
        }
    }
}
