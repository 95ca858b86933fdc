using System.Linq;
using DataAccess.Context;
using Domain;

namespace DataAccess.Repository
{
    /// <summary>A linha única de parâmetros de uma integração.</summary>
    public class ParametrosDeIntegracaoRepository<T> : BasicRepository<T> where T : ParametrosDeIntegracaoBO
    {
        public ParametrosDeIntegracaoRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>Os parâmetros, ou null quando ainda não foram gravados.</summary>
        public T ConsultaParametros()
        {
            return Linhas.FirstOrDefault();
        }

        public void SalvaParametros(T parametros)
        {
            Inclui(parametros);
        }
    }
}
