using System;

namespace DataTransfer.DTO
{
    /// <summary>Filtro da lista de requisições de materiais; o que não é informado não filtra.</summary>
    public class FiltroDeRequisicoesDeMateriaisDTO
    {
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        public string Requisitante { get; set; }
    }
}
