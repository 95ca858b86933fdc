namespace DataTransfer.DTO
{
    /// <summary>Um item retirado ou devolvido: item de estoque, lote e quantidade.</summary>
    public class ItemDeMaterialDTO
    {
        public int IdItemDeEstoque { get; set; }
        public int? IdLote { get; set; }
        public decimal Quantidade { get; set; }
    }
}
