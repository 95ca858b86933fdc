/*
 * Holds plain values only. Situation, crop, farm and operation arrive as text, and Area,
 * ValorPorHa and ValorTotal are stored separately, with nothing here relating them.
 * IdOrdemDeCompra is null when the row has no purchase order.
 */
using System;

namespace DataTransfer.Proxy
{
    /// <summary>Linha de uma lista de ordens de serviço.</summary>
    public class OrdemDeServicoProxy
    {
        public int Id { get; set; }
        public DateTime DataDeEmissao { get; set; }
        public string Situacao { get; set; }
        public string Safra { get; set; }
        public string Fazenda { get; set; }
        public string Operacao { get; set; }
        public decimal Area { get; set; }
        public int NumeroDeAprovacoes { get; set; }
        public int? IdOrdemDeCompra { get; set; }
        public string SituacaoDePagamento { get; set; }
        public decimal ValorPorHa { get; set; }
        public decimal ValorTotal { get; set; }
    }
}
