using System.Collections.Generic;
using System.Linq;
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

        public List<MapaDeCotacoesBO> ListaMapas()
        {
            return Linhas.OrderBy(o => o.Id).ToList();
        }
    }
}
