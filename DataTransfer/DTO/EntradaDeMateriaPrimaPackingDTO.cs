using System;

namespace DataTransfer.DTO
{
    /// <summary>Recebimento de matéria prima (uva) no packing house: quantidade e valor.</summary>
    public class EntradaDeMateriaPrimaPackingDTO
    {
        public int Id { get; set; }
        public int IdPackingHouse { get; set; }
        public int? IdOrdemDeProducao { get; set; }
        public DateTime Data { get; set; }
        public int IdItemDeEstoque { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Valor { get; set; }
        public string Historico { get; set; }
    }
}
