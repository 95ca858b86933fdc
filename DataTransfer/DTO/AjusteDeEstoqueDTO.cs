/*
 * Describes one stock adjustment: date, storage location, item, optional lot, direction given by
 * IsEntrada, quantity, value, history text and an accompanying LancamentoContabilDTO.
 */
using System;

namespace DataTransfer.DTO
{
    /// <summary>Ajuste de estoque: o Id é o do movimento.</summary>
    public class AjusteDeEstoqueDTO
    {
        public int Id { get; set; }
        public DateTime Data { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public int IdItemDeEstoque { get; set; }
        public int? IdLote { get; set; }
        public bool IsEntrada { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Valor { get; set; }
        public string Historico { get; set; }
        public LancamentoContabilDTO LancamentoContabil { get; set; }
    }
}
