using System;

namespace DataTransfer.DTO
{
    /// <summary>Período dos apontamentos e o colaborador (nulo: todos).</summary>
    public class FiltroDaProducaoPorColaboradorDTO
    {
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public int? IdColaborador { get; set; }
    }
}
