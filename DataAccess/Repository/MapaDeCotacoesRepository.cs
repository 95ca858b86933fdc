/*
 * Reads quotation maps by Id through the base repository's ConsultaPorId.
 */
using DataAccess.Context;
using Domain.Compras;

namespace DataAccess.Repository
{
    public class MapaDeCotacoesRepository : BasicRepository<MapaDeCotacoesBO>
    {
        public MapaDeCotacoesRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public MapaDeCotacoesBO ConsultaMapa(int id)
        {
            return ConsultaPorId(id);
        }
    }
}
