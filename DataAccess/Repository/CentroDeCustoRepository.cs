/*
 * Fetches a cost center by Id through the Repositorio given to the constructor.
 */
using DataAccess.Context;
using Domain.ContabilidadeGerencial;

namespace DataAccess.Repository
{
    public class CentroDeCustoRepository : BasicRepository<CentroDeCustoBO>
    {
        public CentroDeCustoRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public CentroDeCustoBO Consulta(int id)
        {
            return ConsultaPorId(id);
        }
    }
}
