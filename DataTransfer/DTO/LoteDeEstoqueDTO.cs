/*
 * Stock lot of one stock item: number, description, and manufacturing and expiry dates that are
 * nullable, so either may be absent.
 */
using System;

namespace DataTransfer.DTO
{
    public class LoteDeEstoqueDTO
    {
        public int Id { get; set; }
        public int IdItemDeEstoque { get; set; }
        public string Numero { get; set; }
        public string Descricao { get; set; }
        public DateTime? DataDeFabricacao { get; set; }
        public DateTime? DataDeValidade { get; set; }
    }
}
