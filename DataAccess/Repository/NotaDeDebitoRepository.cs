/*
 * Debit notes, read by Id and saved through Inclui.
 */
using DataAccess.Context;
using Domain.Servicos;

namespace DataAccess.Repository
{
    public class NotaDeDebitoRepository : BasicRepository<NotaDeDebitoBO>
    {
        public NotaDeDebitoRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public NotaDeDebitoBO ConsultaNota(int id)
        {
            return ConsultaPorId(id);
        }

        public void SalvaNota(NotaDeDebitoBO nota)
        {
            Inclui(nota);
        }
    }
}
