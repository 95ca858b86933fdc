namespace DataTransfer.DTO
{
    /// <summary>
    /// Uma linha dos relatórios de estoque: saldo inicial, entradas, saídas e saldo final do período,
    /// em quantidade e valor, e o custo médio final. Local e lote ficam vazios quando a linha os soma.
    /// </summary>
    public class SaldoDeEstoqueDoPeriodoDTO
    {
        public int? IdLocalDeArmazenagem { get; set; }
        public string NomeDoLocalDeArmazenagem { get; set; }
        public int IdItemDeEstoque { get; set; }
        public string NomeDoItemDeEstoque { get; set; }
        public int? IdLote { get; set; }
        public string NumeroDoLote { get; set; }

        public decimal QuantidadeInicial { get; set; }
        public decimal ValorInicial { get; set; }
        public decimal QuantidadeDeEntradas { get; set; }
        public decimal ValorDeEntradas { get; set; }
        public decimal QuantidadeDeSaidas { get; set; }
        public decimal ValorDeSaidas { get; set; }
        public decimal QuantidadeFinal { get; set; }
        public decimal ValorFinal { get; set; }
        public decimal CustoMedio { get; set; }
    }
}
