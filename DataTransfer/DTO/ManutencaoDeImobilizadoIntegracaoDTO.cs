/*
 * Integration view of a fixed-asset maintenance: date, asset id and name, Tipo and description
 * text, and one Valor instead of line items.
 */
using System;

namespace DataTransfer.DTO
{
    public class ManutencaoDeImobilizadoIntegracaoDTO
    {
        public int Id { get; set; }
        public DateTime Data { get; set; }
        public int IdItemDeImobilizado { get; set; }
        public string ItemDeImobilizado { get; set; }
        public string Tipo { get; set; }
        public string Descricao { get; set; }
        public decimal Valor { get; set; }
    }
}
