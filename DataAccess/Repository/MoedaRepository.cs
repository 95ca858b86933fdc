/*
 * Reads currencies by Id through the base repository's ConsultaPorId.
 */
using DataAccess.Context;
using Domain.ContabilidadeGerencial;

namespace DataAccess.Repository
{
    public class MoedaRepository : BasicRepository<MoedaBO>
    {
        public MoedaRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public MoedaBO ConsultaMoeda(int id)
        {
            return ConsultaPorId(id);
        }
    }
}
