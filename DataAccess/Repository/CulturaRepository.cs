/*
 * Fetches a crop by Id through the BasicRepository base.
 */
using DataAccess.Context;
using Domain.ContabilidadeGerencial;

namespace DataAccess.Repository
{
    public class CulturaRepository : BasicRepository<CulturaBO>
    {
        public CulturaRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public CulturaBO Consulta(int id)
        {
            return ConsultaPorId(id);
        }
    }
}
