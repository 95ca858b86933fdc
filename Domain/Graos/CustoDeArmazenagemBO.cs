using System;

namespace Domain.Graos
{
    /// <summary>
    /// Custo de armazenagem de um item num local no período, com a quebra técnica (perda de peso
    /// na guarda) apurada para ele.
    /// </summary>
    public class CustoDeArmazenagemBO : BasicBO
    {
        public int IdLocalDeArmazenagem { get; set; }
        public int IdItemDeEstoque { get; set; }
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }

        /// <summary>Uma das FormasDeCobrancaDeCustosDeArmazenagem.</summary>
        public string FormaDeCobranca { get; set; }
        public decimal Valor { get; set; }
        public decimal QuantidadeDeQuebraTecnica { get; set; }
        public decimal ValorDeQuebraTecnica { get; set; }
    }
}
