using System;

namespace Domain.IRPF
{
    /// <summary>
    /// Lançamento do livro do IRPF: a partida de um lançamento contábil numa conta do IRPF
    /// (crédito = entrada, débito = saída), com o imóvel rural a que se refere.
    /// </summary>
    public class LancamentoIRPFBO : BasicBO
    {
        public int IdLancamentoContabil { get; set; }
        public string Origem { get; set; }
        public int IdOrigem { get; set; }
        public DateTime DataReferencia { get; set; }
        public string Historico { get; set; }
        public int IdContaIRPF { get; set; }
        public int IdContaContabil { get; set; }
        public int? IdImovelRural { get; set; }
        public decimal ValorEntrada { get; set; }
        public decimal ValorSaida { get; set; }
    }
}
