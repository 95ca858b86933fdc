/*
 * Reads state registrations by Id, or lists all of them.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.ContabilidadeGerencial;

namespace DataAccess.Repository
{
    public class InscricaoEstadualRepository : BasicRepository<InscricaoEstadualBO>
    {
        public InscricaoEstadualRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public InscricaoEstadualBO Consulta(int id)
        {
            return ConsultaPorId(id);
        }

        public List<InscricaoEstadualBO> ListaInscricoes()
        {
            // Sorted by Id in ascending order, returned as a new list on each call.
            return Linhas.OrderBy(i => i.Id).ToList();
        }
    }
}
