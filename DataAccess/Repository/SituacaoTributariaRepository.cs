/*
 * Fetches a SituacaoTributariaBO by Id; the lookup itself is the base repository's ConsultaPorId
 * with nothing added here.
 */
using DataAccess.Context;
using Domain.Vendas;

namespace DataAccess.Repository
{
    public class SituacaoTributariaRepository : BasicRepository<SituacaoTributariaBO>
    {
        public SituacaoTributariaRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public SituacaoTributariaBO ConsultaSituacaoTributaria(int id)
        {
            return ConsultaPorId(id);
        }
    }
}
