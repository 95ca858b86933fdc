/*
 * Holds a supplier payable's data (company, supplier, source document, issue and due dates,
 * amount, amount paid and payment date) with no behavior of its own.
 */
using System;

namespace Domain.Financeiro
{
    /// <summary>Título a pagar a um fornecedor, de um documento de origem (Origem, IdOrigem).</summary>
    public class ContaAPagarBO : BasicBO
    {
        public int IdEmpresa { get; set; }
        public int IdFornecedor { get; set; }
        public string Origem { get; set; }
        public int IdOrigem { get; set; }
        public string NumeroDocumento { get; set; }
        public string Historico { get; set; }
        public DateTime DataDeEmissao { get; set; }
        public DateTime DataDeVencimento { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorPago { get; set; }
        /// <summary>
        /// Nullable, unlike the issue and due dates, so a title can exist with no payment date.
        /// </summary>
        public DateTime? DataDePagamento { get; set; }
    }
}
