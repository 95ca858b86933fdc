using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>As manutenções de ativos fixos de um período e o seu valor total.</summary>
    public class ManutencoesDeAtivoFixoDTO
    {
        public List<ManutencaoDeAtivoFixoDTO> Manutencoes { get; set; } = new List<ManutencaoDeAtivoFixoDTO>();
        public decimal ValorTotal { get; set; }
    }
}
