/*
 * Saves a batch of events by passing each one to Inclui in the order given.
 */
using System.Collections.Generic;
using DataAccess.Context;
using Domain.Evento;

namespace DataAccess.Repository
{
    public class EventoRepository : BasicRepository<EventoBO>
    {
        public EventoRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public void SalvaEventos(IEnumerable<EventoBO> eventos)
        {
            foreach (var evento in eventos)
                Inclui(evento);
        }
    }
}
