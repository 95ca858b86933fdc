using DataAccess.Context;
using Domain.ContabilidadeGerencial;

namespace DataAccess.Repository
{
    public class ContaContabilRepository : BasicRepository<ContaContabilBO>
    {
        public ContaContabilRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public ContaContabilBO ConsultaConta(int id)
        {
            return ConsultaPorId(id);
        }

        /// <summary>A conta cujo Id é o valor do parâmetro de sistema, ou null.</summary>
        public ContaContabilBO ConsultaContaParametrizada(string nomeDoParametro)
        {
            return ConsultaPorId(Repositorio.ParametrosDeSistema.ValorDeParametroAsInt(nomeDoParametro));
        }
    }
}
