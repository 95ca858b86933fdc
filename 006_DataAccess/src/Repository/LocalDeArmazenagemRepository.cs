using DataAccess.Context;
using Domain.Estoques;

namespace DataAccess.Repository
{
    public class LocalDeArmazenagemRepository : BasicRepository<LocalDeArmazenagemBO>
    {
        public LocalDeArmazenagemRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public LocalDeArmazenagemBO ConsultaLocal(int id)
        {
            return ConsultaPorId(id);
        }
    }
}
