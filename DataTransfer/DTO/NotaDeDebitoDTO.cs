/*
 * Empty class holding an empty nested Item class, with no data.
 */
namespace DataTransfer.DTO
{
    public class NotaDeDebitoDTO
    {
        public class Item
        {
        }
    }
}
