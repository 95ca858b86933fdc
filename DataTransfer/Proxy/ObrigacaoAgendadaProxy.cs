/*
 * Declares an empty class, so an instance carries no data.
 */
namespace DataTransfer.Proxy
{
    public class ObrigacaoAgendadaProxy
    {
    }
}
