/*
 * Reads the TortaRix integration event log through the generic event reader.
 */
using Domain.TortaRix;

namespace DataAccess.Reader
{
    public class EventoTortaRixReader : EventoDeIntegracaoReader<EventoTortaRixBO>
    {
    }
}
