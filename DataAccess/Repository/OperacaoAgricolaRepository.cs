/*
 * Reads agricultural operations by Id through the base repository's ConsultaPorId.
 */
using DataAccess.Context;
using Domain.ControleAgricola;

namespace DataAccess.Repository
{
    public class OperacaoAgricolaRepository : BasicRepository<OperacaoAgricolaBO>
    {
        public OperacaoAgricolaRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public OperacaoAgricolaBO Consulta(int id)
        {
            return ConsultaPorId(id);
        }
    }
}
