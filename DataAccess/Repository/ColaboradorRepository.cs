/*
 * Fetches a worker by Id through the BasicRepository base.
 */
using DataAccess.Context;
using Domain.ControleAgricola;

namespace DataAccess.Repository
{
    public class ColaboradorRepository : BasicRepository<ColaboradorBO>
    {
        public ColaboradorRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public ColaboradorBO Consulta(int id)
        {
            return ConsultaPorId(id);
        }
    }
}
