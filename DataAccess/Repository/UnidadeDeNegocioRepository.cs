/*
 * Fetches one UnidadeDeNegocioBO by Id through the base repository's ConsultaPorId, with no
 * filtering or loading added here.
 */
using DataAccess.Context;
using Domain.ContabilidadeGerencial;

namespace DataAccess.Repository
{
    public class UnidadeDeNegocioRepository : BasicRepository<UnidadeDeNegocioBO>
    {
        public UnidadeDeNegocioRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public UnidadeDeNegocioBO ConsultaUnidade(int id)
        {
            return ConsultaPorId(id);
        }
    }
}
