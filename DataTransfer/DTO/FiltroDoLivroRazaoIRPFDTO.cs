/*
 * Declares a public class with no members; it holds no criteria.
 */
namespace DataTransfer.DTO
{
    public class FiltroDoLivroRazaoIRPFDTO
    {
    }
}
