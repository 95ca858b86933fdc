/*
 * Declares a public class with no members, so it carries nothing.
 */
namespace DataTransfer.DTO
{
    public class FiltroDoRazaoIRPFDTO
    {
    }
}
