/*
 * Declares ContabilistaDTO as an empty class without any properties.
 */
namespace DataTransfer.DTO
{
    public class ContabilistaDTO
    {
    }
}
