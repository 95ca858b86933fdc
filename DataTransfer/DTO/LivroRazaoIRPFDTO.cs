/*
 * Declares a public class with no members, so it holds no data.
 */
namespace DataTransfer.DTO
{
    public class LivroRazaoIRPFDTO
    {
    }
}
