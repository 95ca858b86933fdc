using System.Collections.Generic;
using System.Linq;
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

        public List<SituacaoTributariaBO> Lista()
        {
            return Linhas.OrderBy(s => s.Cst).ToList();
        }
    }
}
