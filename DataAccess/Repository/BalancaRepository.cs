/*
 * Gets and saves scales by Id, passing straight through to the BasicRepository base.
 */
using DataAccess.Context;
using Domain.Estoques;

namespace DataAccess.Repository
{
    public class BalancaRepository : BasicRepository<BalancaBO>
    {
        public BalancaRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public BalancaBO ConsultaBalanca(int id)
        {
            return ConsultaPorId(id);
        }

        public void SalvaBalanca(BalancaBO balanca)
        {
            Inclui(balanca);
        }
    }
}
