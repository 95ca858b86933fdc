/*
 * Gives access to profile rows, listing all of them in ascending Id order so callers get a stable
 * sequence.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Administracao;

namespace DataAccess.Repository
{
    public class PerfilRepository : BasicRepository<PerfilBO>
    {
        public PerfilRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public List<PerfilBO> ListaPerfis()
        {
            return Linhas.OrderBy(p => p.Id).ToList();
        }
    }
}
