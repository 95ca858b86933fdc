/*
 * Declares a public class with no members; instances carry nothing.
 */
namespace DataTransfer.DTO
{
    public class LivroDiarioIRPFDTO
    {
    }
}
