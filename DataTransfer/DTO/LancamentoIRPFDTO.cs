/*
 * IRPF ledger row: ties a ledger entry id and an Origem/IdOrigem pair to an IRPF account (id,
 * code, name), an optional rural property, and separate inflow and outflow values.
 */
using System;

namespace DataTransfer.DTO
{
    public class LancamentoIRPFDTO
    {
        public int Id { get; set; }
        public int IdLancamentoContabil { get; set; }
        public string Origem { get; set; }
        public int IdOrigem { get; set; }
        public DateTime DataReferencia { get; set; }
        public string Historico { get; set; }
        public int IdContaIRPF { get; set; }
        public string CodigoDaConta { get; set; }
        public string NomeDaConta { get; set; }
        public int? IdImovelRural { get; set; }
        public string NomeDoImovelRural { get; set; }
        public decimal ValorEntrada { get; set; }
        public decimal ValorSaida { get; set; }
    }
}
