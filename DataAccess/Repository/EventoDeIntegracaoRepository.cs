/*
 * Saves integration events of any type derived from EventoDeIntegracaoBO through one generic
 * repository.
 */
using DataAccess.Context;
using Domain;

namespace DataAccess.Repository
{
    public class EventoDeIntegracaoRepository<T> : BasicRepository<T> where T : EventoDeIntegracaoBO
    {
        public EventoDeIntegracaoRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public void SalvaEvento(T evento)
        {
            Inclui(evento);
        }
    }
}
