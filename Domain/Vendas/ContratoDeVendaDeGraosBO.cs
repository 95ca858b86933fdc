using System;

namespace Domain.Vendas
{
    /// <summary>Contrato de venda de grãos de uma empresa a um cliente num ano agrícola, com a quantidade já entregue.</summary>
    public class ContratoDeVendaDeGraosBO : BasicBO
    {
        public int IdEmpresa { get; set; }
        public int IdCliente { get; set; }
        public int IdAnoAgricola { get; set; }
        public int IdItemDeEstoque { get; set; }
        public string Numero { get; set; }
        public DateTime DataDoContrato { get; set; }
        public decimal Quantidade { get; set; }
        public decimal QuantidadeEntregue { get; set; }
        public decimal PrecoUnitario { get; set; }
        public bool IsEntregaAutorizada { get; set; }
        public bool IsEncerrado { get; set; }
    }
}
