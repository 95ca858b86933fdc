namespace Domain.Estoques
{
    /// <summary>Saldo atual de um item num local (e lote).</summary>
    public class SaldoDeEstoque
    {
        public int IdLocalDeArmazenagem { get; set; }
        public int IdItem { get; set; }
        public int? IdLote { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Valor { get; set; }
    }
}
