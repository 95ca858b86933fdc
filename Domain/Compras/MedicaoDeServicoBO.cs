using System;

namespace Domain.Compras
{
    /// <summary>Quantidade medida de um item de uma ordem de serviço (compra de serviços).</summary>
    public class MedicaoDeServicoBO : BasicBO
    {
        public int IdOrdemDeCompra { get; set; }
        public int IdItemDeOrdemDeCompra { get; set; }
        public DateTime Data { get; set; }
        public decimal QuantidadeMedida { get; set; }
    }
}
