/*
 * Reads crops by Id through the base repository's ConsultaPorId, with no other rule of its own.
 */
using DataAccess.Context;
using Domain.ControleAgricola;

namespace DataAccess.Repository
{
    public class LavouraRepository : BasicRepository<LavouraBO>
    {
        public LavouraRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>A lavoura; nula quando não existe.</summary>
        public LavouraBO Consulta(int id)
        {
            return ConsultaPorId(id);
        }
    }
}
