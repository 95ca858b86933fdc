/*
 * Event that marks the service order with this id as closed.
 */
namespace RemoteMobileDataTransfer.Events
{
    public class OrdemDeServicoEncerrada
    {
        public int IdOrdem { get; set; }
    }
}
