/*
 * Read-only row for one received load that pairs each measured quality value, moisture and
 * impurity, with its discount and carries the weights before and after. No value is derived here;
 * all come from whoever fills the row.
 */
using System;

namespace Domain.view
{
    /// <summary>Descontos de classificação de uma carga recebida.</summary>
    public class ViewDescontoPorCarga
    {
        public int IdRomaneioDeEntrada { get; set; }
        public string NumeroDoTicket { get; set; }
        public DateTime Data { get; set; }
        public string Placa { get; set; }
        public decimal PesoLiquido { get; set; }
        public decimal Umidade { get; set; }
        public decimal DescontoDeUmidade { get; set; }
        public decimal Impureza { get; set; }
        public decimal DescontoDeImpureza { get; set; }
        public decimal TotalDeDescontos { get; set; }
        public decimal PercentualDeDesconto { get; set; }
        public decimal PesoLiquidoFinal { get; set; }
    }
}
