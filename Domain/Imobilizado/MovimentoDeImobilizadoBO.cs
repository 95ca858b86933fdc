using System;

namespace Domain.Imobilizado
{
    /// <summary>Movimento de um item do imobilizado; o tipo é um TipoDeMovimentoDeImobilizadoVO (depreciação...).</summary>
    public class MovimentoDeImobilizadoBO : BasicBO
    {
        public int IdItemDeImobilizado { get; set; }
        public int IdTipo { get; set; }
        public DateTime Data { get; set; }
        public decimal Valor { get; set; }
        public string Historico { get; set; }
    }
}
