using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Vendas;

namespace DataAccess.Repository
{
    public class NaturezaDeOperacaoRepository : BasicRepository<NaturezaDeOperacaoBO>
    {
        public NaturezaDeOperacaoRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public NaturezaDeOperacaoBO Consulta(int id)
        {
            return ConsultaPorId(id);
        }

        public List<NaturezaDeOperacaoBO> Lista()
        {
            return Linhas.OrderBy(n => n.Descricao).ToList();
        }

        public void Salva(NaturezaDeOperacaoBO natureza)
        {
            Inclui(natureza);
        }

        public void Exclui(int id)
        {
            Remove(id);
        }
    }
}
