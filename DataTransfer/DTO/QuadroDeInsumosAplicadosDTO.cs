using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Os insumos aplicados em cada lavoura (quantidade, dose média por hectare e valor) e os totais por item.</summary>
    public class QuadroDeInsumosAplicadosDTO
    {
        public List<Linha> Linhas { get; set; } = new List<Linha>();
        public List<Linha> TotaisPorItem { get; set; } = new List<Linha>();

        public class Linha
        {
            public string Lavoura { get; set; }
            public decimal Area { get; set; }
            public string Item { get; set; }
            public decimal Quantidade { get; set; }
            public decimal DosePorHa { get; set; }
            public decimal Valor { get; set; }
        }
    }
}
