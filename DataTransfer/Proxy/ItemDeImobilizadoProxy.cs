namespace DataTransfer.Proxy
{
    /// <summary>Item do imobilizado para listas de escolha.</summary>
    public class ItemDeImobilizadoProxy
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public int IdEmpresa { get; set; }
        public bool Ativo { get; set; }
    }
}
