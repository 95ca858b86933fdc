/*
 * Holds an IRPF balance report: a list of account rows, created empty rather than null, plus
 * overall totals of entries and exits and a Resultado.
 */
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Saldos das contas do IRPF (entradas menos saídas) antes e no fim do período.</summary>
    public class BalanceteIRPFDTO
    {
        public List<ContaDTO> Contas { get; set; } = new List<ContaDTO>();
        public decimal TotalDeEntradas { get; set; }
        public decimal TotalDeSaidas { get; set; }
        public decimal Resultado { get; set; }

        public class ContaDTO
        {
            public int IdContaIRPF { get; set; }
            public string Codigo { get; set; }
            public string Nome { get; set; }
            /// <summary>
            /// IsReceita marks the account kind; nothing in this class derives the saldos, so
            /// whoever fills the DTO must set them.
            /// </summary>
            public bool IsReceita { get; set; }
            public decimal SaldoAnterior { get; set; }
            public decimal Entradas { get; set; }
            public decimal Saidas { get; set; }
            public decimal SaldoFinal { get; set; }
        }
    }
}
