using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>As leituras de horímetro/odômetro de um item do imobilizado, por data.</summary>
    public class HistoricoDeHorimetroOdometroDTO
    {
        public int IdItemDeImobilizado { get; set; }
        public string NomeDoItem { get; set; }
        public List<LeituraDTO> Leituras { get; set; } = new List<LeituraDTO>();

        public class LeituraDTO
        {
            public DateTime Data { get; set; }
            public decimal Valor { get; set; }
        }
    }
}
