/*
 * Operation types, read by Id, saved through Inclui and removed by Id, with no rules of their own.
 */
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
