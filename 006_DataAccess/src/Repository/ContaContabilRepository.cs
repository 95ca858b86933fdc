using System.Linq;
using DataAccess.Context;
using Domain.Administracao;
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

        /// <summary>A conta cujo Id é o valor do parâmetro de sistema de nome dado, ou null quando o parâmetro não existe.</summary>
        public ContaContabilBO ConsultaContaParametrizada(string codigoDoParametro)
        {
            var idConta = Repositorio.ParametrosDeSistema.ValorDeParametroAsInt(codigoDoParametro);
            return idConta == 0 ? null : ConsultaConta(idConta);
        }
    }
}
