using System;

namespace DataTransfer.DTO
{
    /// <summary>Período das aplicações, a fazenda e o item (nulos: todos).</summary>
    public class FiltroDoRelatorioDeAplicacoesDeDefensivosDTO
    {
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public int? IdFazenda { get; set; }
        public int? IdItemDeEstoque { get; set; }
    }
}
