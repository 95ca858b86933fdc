using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Evento;

namespace BusinessObjects.service
{
    /// <summary>
    /// Publica os eventos de estoque depois da confirmação da transação que os gerou: cada evento
    /// passa a constar como publicado, com a data e hora da publicação, no banco em que ocorreu.
    /// </summary>
    public static class EventosService
    {
        public static void IncluiEventos(string nomeDoBanco, IEnumerable<EventoBO> eventos)
        {
            var lista = eventos.ToList();
            if (lista.Count == 0)
                return;
            WorkingUnit.InitWithoutSession(nomeDoBanco);
            try
            {
                var agora = DateTime.Now;
                lista.ForEach(e => e.DataEHoraDaPublicacao = agora);
                var repositorio = new Repositorio();
                repositorio.Eventos.SalvaEventos(lista);
                repositorio.SubmitChanges();
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }
    }
}
