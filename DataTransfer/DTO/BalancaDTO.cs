/*
 * Holds just an Id and a Nome for a scale record.
 */
namespace DataTransfer.DTO
{
    public class BalancaDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
    }
}
