/*
 * Finds a UnidadeDaFederacaoBO by its Sigla, returning the first matching row, or null when no row
 * matches.
 */
using System.Linq;
using DataAccess.Context;
using Domain.Financeiro;

namespace DataAccess.Repository
{
    public class UnidadeDaFederacaoRepository : BasicRepository<UnidadeDaFederacaoBO>
    {
        public UnidadeDaFederacaoRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public UnidadeDaFederacaoBO ConsultaUnidade(string sigla)
        {
            return Linhas.FirstOrDefault(u => u.Sigla == sigla);
        }
    }
}
