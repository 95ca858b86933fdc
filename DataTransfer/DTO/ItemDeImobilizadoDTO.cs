/*
 * Declares a public class with no members; instances carry no data.
 */
namespace DataTransfer.DTO
{
    public class ItemDeImobilizadoDTO
    {
    }
}
