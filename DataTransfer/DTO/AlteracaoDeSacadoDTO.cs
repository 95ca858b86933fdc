/*
 * Declares AlteracaoDeSacadoDTO as an empty class with no properties or methods.
 */
namespace DataTransfer.DTO
{
    public class AlteracaoDeSacadoDTO
    {
    }
}
