/*
 * Fetches a tax class by Id, delegating to ConsultaPorId of the BasicRepository base.
 */
using DataAccess.Context;
using Domain.Vendas;

namespace DataAccess.Repository
{
    public class ClasseTributariaRepository : BasicRepository<ClasseTributariaBO>
    {
        public ClasseTributariaRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public ClasseTributariaBO ConsultaClasseTributaria(int id)
        {
            return ConsultaPorId(id);
        }
    }
}
