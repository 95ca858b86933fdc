namespace Domain.Compras
{
    /// <summary>Quantidade de um item de ordem de compra entregue por um item de nota fiscal de compra.</summary>
    public class EntregaDeCompraBO : BasicBO
    {
        public int IdNotaFiscalDeCompra { get; set; }
        public int IdItemDeNotaFiscalDeCompra { get; set; }
        public int? IdOrdemDeCompra { get; set; }
        public int? IdItemDeOrdemDeCompra { get; set; }
        public decimal Quantidade { get; set; }
    }
}
