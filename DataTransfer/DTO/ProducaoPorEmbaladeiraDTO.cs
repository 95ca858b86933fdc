using System;

namespace DataTransfer.DTO
{
    /// <summary>A produção de uma embaladeira num dia: caixas, quilos e a faixa de produção.</summary>
    public class ProducaoPorEmbaladeiraDTO
    {
        public int IdEmbaladeira { get; set; }
        public string NomeDaEmbaladeira { get; set; }
        public DateTime Data { get; set; }
        public int Caixas { get; set; }
        public decimal Quilos { get; set; }
        public string Faixa { get; set; }
    }
}
