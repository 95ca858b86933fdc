using System;

namespace DataTransfer.DTO
{
    /// <summary>Transferência de uma quantidade de um item (e lote) de um local de armazenagem para outro.</summary>
    public class TransferenciaDeEstoqueDTO
    {
        public int Id { get; set; }
        public DateTime DataReferencia { get; set; }
        public int IdLocalDeOrigem { get; set; }
        public int IdLocalDeDestino { get; set; }
        public int IdItemDeEstoque { get; set; }
        public int? IdLote { get; set; }
        public decimal Quantidade { get; set; }
    }
}
