/*
 * Declares DesempenhoPorLocalDTO without members, so it holds nothing at all.
 */
namespace DataTransfer.DTO
{
    public class DesempenhoPorLocalDTO
    {
    }
}
