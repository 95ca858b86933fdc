/*
 * Flat row for one instalment of a financing contract. It carries the contract, company, supplier,
 * currency and optional links, then the contract's dates and rates, then the amounts of the
 * instalment, its payable and its payment. It has no logic, and nothing here ties the amounts
 * together; the contract's fields repeat on every instalment row.
 */
using System;

namespace DataAccess.DBView
{
    /// <summary>Uma parcela de contrato de financiamento, com os dados do contrato e do seu pagamento.</summary>
    public class ParcelaDeFinanciamentoDBView
    {
        public int IdContrato { get; set; }
        public string NumeroDoContrato { get; set; }
        public string NumeroParcela { get; set; }
        public int IdEmpresa { get; set; }
        public string NomeDaEmpresa { get; set; }
        public int IdFornecedor { get; set; }
        public string NomeDoFornecedor { get; set; }
        public string CnpjDoFornecedor { get; set; }
        public string CpfDoFornecedor { get; set; }
        public int IdMoeda { get; set; }
        public string NomeDaMoeda { get; set; }
        /// <summary>
        /// The business unit, agricultural year and rural property links are nullable, so a
        /// contract may have none of them.
        /// </summary>
        public int? IdUnidadeDeNegocio { get; set; }
        public string NomeDaUnidadeDeNegocio { get; set; }
        public int? IdAnoAgricola { get; set; }
        public string NomeDoAnoAgricola { get; set; }
        public int? IdImovelRural { get; set; }
        public string NomeDoImovel { get; set; }
        public string MatriculaDoImovel { get; set; }
        public int? IdContaCredito { get; set; }
        public int? IdSituacaoDoCambio { get; set; }
        public string NomeDaCategoria { get; set; }
        public string Garantia { get; set; }
        public string Objeto { get; set; }
        public string TipoDeRecurso { get; set; }
        public DateTime DataDaContratacao { get; set; }
        public DateTime DataVencimento { get; set; }
        /// <summary>
        /// DataPagamento and IdContaAPagar are nullable, so an instalment can be unpaid or have no
        /// payable. ValorPago is still a number in that case, defaulting to 0.
        /// </summary>
        public DateTime? DataPagamento { get; set; }
        public int? IdContaAPagar { get; set; }
        public decimal? TaxaEfetivaDeJuros { get; set; }
        public decimal? TaxaDeCambioInicial { get; set; }
        public decimal ValorTomado { get; set; }
        public decimal ValorTotalDoInvestimento { get; set; }
        public decimal ValorPrincipal { get; set; }
        public decimal ValorDosJuros { get; set; }
        public decimal ValorOutrosAcrescimosEDescontos { get; set; }
        public decimal ValorTotalDaContaAPagar { get; set; }
        public decimal ValorPago { get; set; }
        /// <summary>
        /// The foreign-currency amounts are nullable, for instalments that have no foreign-currency
        /// figures.
        /// </summary>
        public decimal? ValorPrincipalEmMoedaEstrangeira { get; set; }
        public decimal? ValorDosJurosEmMoedaEstrangeira { get; set; }
    }
}
