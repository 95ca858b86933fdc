namespace DataTransfer.DTO
{
    /// <summary>Packing house: o galpão de embalagem, com o local de armazenagem do seu estoque.</summary>
    public class PackingHouseDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
    }
}
