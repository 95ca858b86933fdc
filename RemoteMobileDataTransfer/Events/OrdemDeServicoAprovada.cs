/*
 * Event that marks the service order with this id as approved.
 */
namespace RemoteMobileDataTransfer.Events
{
    public class OrdemDeServicoAprovada
    {
        public int IdOrdem { get; set; }
    }
}
