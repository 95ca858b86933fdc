/*
 * Holds an embaladeira's Id and Nome plus the Id of its packing house.
 */
namespace DataTransfer.DTO
{
    public class EmbaladeiraDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public int IdPackingHouse { get; set; }
    }
}
