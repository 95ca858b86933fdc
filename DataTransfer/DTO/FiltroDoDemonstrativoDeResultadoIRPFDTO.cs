/*
 * Declares a public class with no members; instances carry no criteria.
 */
namespace DataTransfer.DTO
{
    public class FiltroDoDemonstrativoDeResultadoIRPFDTO
    {
    }
}
