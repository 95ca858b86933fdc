/*
 * Declares a public class with no members, carrying no fields at all.
 */
namespace DataTransfer.DTO
{
    public class ImobilizadoPorUnidadeDeNegocioDTO
    {
    }
}
