using System.Collections.Generic;
using System.Linq;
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

        public List<MoedaBO> ListaMoedas()
        {
            return Linhas.OrderBy(o => o.Id).ToList();
        }
    }
}
