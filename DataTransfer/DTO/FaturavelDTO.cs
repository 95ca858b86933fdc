/*
 * FaturavelDTO declares an empty body and holds no state at all.
 */
namespace DataTransfer.DTO
{
    public class FaturavelDTO
    {
    }
}
