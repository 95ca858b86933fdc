/*
 * Event that removes a withdrawal movement, identified with its service order.
 */
namespace RemoteMobileDataTransfer.Events
{
    public class RetiradaDeInsumoExcluida
    {
        public int IdMovimento { get; set; }
        public int IdOrdem { get; set; }
    }
}
