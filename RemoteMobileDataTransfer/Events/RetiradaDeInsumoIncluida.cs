/*
 * Event that withdraws an input from stock for a service order. It has the same shape as the
 * return event, with an optional lot.
 */
using System;

namespace RemoteMobileDataTransfer.Events
{
    public class RetiradaDeInsumoIncluida
    {
        public int IdOrdem { get; set; }
        public int IdItemDeEstoque { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public int? IdLote { get; set; }
        public DateTime Data { get; set; }
        public decimal Quantidade { get; set; }
    }
}
