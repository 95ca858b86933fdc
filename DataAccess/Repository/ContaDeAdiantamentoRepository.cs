/*
 * Finds and saves advance accounts, keyed by company and holder.
 */
using System.Linq;
using DataAccess.Context;
using Domain.Financeiro;

namespace DataAccess.Repository
{
    public class ContaDeAdiantamentoRepository : BasicRepository<ContaDeAdiantamentoBO>
    {
        public ContaDeAdiantamentoRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>A conta da empresa com o titular, ou null.</summary>
        public ContaDeAdiantamentoBO Consulta(int idEmpresa, int idTitular)
        {
            // Gives the first match for the pair, or null when the company has no account for that
            // holder.
            return Linhas.FirstOrDefault(c => c.IdEmpresa == idEmpresa && c.IdTitular == idTitular);
        }

        public void Salva(ContaDeAdiantamentoBO conta)
        {
            Inclui(conta);
        }
    }
}
