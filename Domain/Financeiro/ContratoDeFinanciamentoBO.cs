using System;
using System.Collections.Generic;

namespace Domain.Financeiro
{
    /// <summary>Contrato de financiamento (crédito rural, investimento) tomado de um fornecedor, com as suas parcelas.</summary>
    public class ContratoDeFinanciamentoBO : BasicBO
    {
        public string NumeroDoContrato { get; set; }
        public int IdEmpresa { get; set; }
        public int IdFornecedor { get; set; }
        public int IdMoeda { get; set; } = 1;
        public int? IdUnidadeDeNegocio { get; set; }
        public int? IdAnoAgricola { get; set; }
        public int? IdImovelRural { get; set; }
        public int? IdContaCredito { get; set; }
        public int? IdSituacaoDoCambio { get; set; }
        public string Categoria { get; set; }
        public string Garantia { get; set; }
        public string Objeto { get; set; }
        public string TipoDeRecurso { get; set; }
        public DateTime DataDaContratacao { get; set; }
        public decimal ValorTomado { get; set; }
        public decimal ValorTotalDoInvestimento { get; set; }

        /// <summary>Taxa efetiva de juros ao ano, em %.</summary>
        public decimal? TaxaEfetivaDeJuros { get; set; }
        public decimal? TaxaDeCambioInicial { get; set; }
        public List<Parcela> Parcelas { get; set; } = new List<Parcela>();

        public class Parcela
        {
            public string NumeroParcela { get; set; }
            public DateTime DataVencimento { get; set; }
            public decimal ValorPrincipal { get; set; }
            public decimal ValorDosJuros { get; set; }
            public decimal ValorOutrosAcrescimosEDescontos { get; set; }
            public decimal? ValorPrincipalEmMoedaEstrangeira { get; set; }
            public decimal? ValorDosJurosEmMoedaEstrangeira { get; set; }

            /// <summary>Título a pagar da parcela, de que vêm o valor e a data do pagamento.</summary>
            public int? IdContaAPagar { get; set; }
        }
    }
}
