namespace DataTransfer.DTO
{
    /// <summary>O último custo médio diferente de zero de um item num local (e o lote da ficha).</summary>
    public class CustoMedioDeEstoqueDTO
    {
        public decimal CustoMedio { get; set; }
        public int IdItemDeEstoque { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public string NumeroDoLote { get; set; }
    }
}
