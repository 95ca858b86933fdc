/*
 * Exposes one payable for integration: company and supplier by Id and name, document, dates, and
 * the amounts Valor, ValorPago and Saldo, which nothing here keeps consistent with each other.
 */
using System;

namespace DataTransfer.DTO
{
    public class ContaAPagarIntegracaoDTO
    {
        public int Id { get; set; }
        public int IdEmpresa { get; set; }
        public string Empresa { get; set; }
        public int IdFornecedor { get; set; }
        public string Fornecedor { get; set; }
        public string CnpjCpfDoFornecedor { get; set; }
        public string NumeroDocumento { get; set; }
        public string Historico { get; set; }
        public DateTime DataDeEmissao { get; set; }
        public DateTime DataDeVencimento { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorPago { get; set; }
        public decimal Saldo { get; set; }
    }
}
