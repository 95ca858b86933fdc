using System;

namespace DataTransfer.DTO
{
    /// <summary>Uma aplicação de uma ficha de aplicação de insumos, com o valor da sua saída de estoque.</summary>
    public class AplicacaoDeInsumoDTO
    {
        public int IdFicha { get; set; }
        public int IdAplicacao { get; set; }
        public DateTime Data { get; set; }
        public int IdFazenda { get; set; }
        public int IdLavoura { get; set; }
        public int IdItemDeEstoque { get; set; }
        public string Fazenda { get; set; }
        public string Lavoura { get; set; }
        public string Safra { get; set; }
        public string Item { get; set; }
        public decimal Area { get; set; }
        public decimal Dose { get; set; }
        public decimal QuantidadeTotal { get; set; }
        public decimal Valor { get; set; }
    }
}
