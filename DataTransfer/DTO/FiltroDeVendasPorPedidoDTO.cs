/*
 * Carries one sales order id, non-nullable, so it reads zero when unset.
 */
namespace DataTransfer.DTO
{
    public class FiltroDeVendasPorPedidoDTO
    {
        public int IdPedidoDeVenda { get; set; }
    }
}
