/*
 * Reads stock transfers by Id and saves them, passing each call unchanged to the base repository's
 * ConsultaPorId and Inclui, so any validation of a transfer belongs to the caller.
 */
using DataAccess.Context;
using Domain.Estoques;

namespace DataAccess.Repository
{
    public class TransferenciaDeEstoqueRepository : BasicRepository<TransferenciaDeEstoqueBO>
    {
        public TransferenciaDeEstoqueRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>A transferência, ou null.</summary>
        public TransferenciaDeEstoqueBO Consulta(int id)
        {
            return ConsultaPorId(id);
        }

        public void Salva(TransferenciaDeEstoqueBO transferencia)
        {
            Inclui(transferencia);
        }
    }
}
