/*
 * Reads the Nuntec integration event log through the generic event reader.
 */
using Domain.Nuntec;

namespace DataAccess.Reader
{
    public class EventoNuntecReader : EventoDeIntegracaoReader<EventoNuntecBO>
    {
    }
}
