using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>As horas e a produção de um colaborador no período, com os seus apontamentos.</summary>
    public class ProducaoPorColaboradorDTO
    {
        public int IdColaborador { get; set; }
        public string Colaborador { get; set; }
        public decimal Horas { get; set; }
        public decimal Producao { get; set; }
        public decimal ProducaoPorHora { get; set; }
        public List<ApontamentoDeMaoDeObraDTO> Apontamentos { get; set; } = new List<ApontamentoDeMaoDeObraDTO>();
    }
}
