/*
 * Carries one fueling record for integration: date, fuel stock item and name, quantity and total
 * value, and an optional fixed-asset item that may be null.
 */
using System;

namespace DataTransfer.DTO
{
    public class AbastecimentoDeCombustivelIntegracaoDTO
    {
        public int Id { get; set; }
        public DateTime Data { get; set; }
        public int? IdItemDeImobilizado { get; set; }
        public string ItemDeImobilizado { get; set; }
        public int IdItemDeEstoque { get; set; }
        public string Combustivel { get; set; }
        public decimal Quantidade { get; set; }
        public decimal ValorTotal { get; set; }
    }
}
