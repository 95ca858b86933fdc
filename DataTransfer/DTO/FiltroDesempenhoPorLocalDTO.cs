/*
 * Declares a public class with no members, so instances hold nothing.
 */
namespace DataTransfer.DTO
{
    public class FiltroDesempenhoPorLocalDTO
    {
    }
}
