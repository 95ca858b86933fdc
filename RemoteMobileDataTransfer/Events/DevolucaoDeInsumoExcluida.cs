/*
 * Event that removes a return movement, identified with its service order.
 */
namespace RemoteMobileDataTransfer.Events
{
    public class DevolucaoDeInsumoExcluida
    {
        public int IdMovimento { get; set; }
        public int IdOrdem { get; set; }
    }
}
