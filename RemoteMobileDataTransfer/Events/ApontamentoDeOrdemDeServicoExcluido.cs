/*
 * Event that removes a log entry, identified together with its order.
 */
namespace RemoteMobileDataTransfer.Events
{
    public class ApontamentoDeOrdemDeServicoExcluido
    {
        public int IdApontamento { get; set; }
        public int IdOrdem { get; set; }
    }
}
