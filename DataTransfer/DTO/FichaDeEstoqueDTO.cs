/*
 * Declares FichaDeEstoqueDTO as a class with no members or data.
 */
namespace DataTransfer.DTO
{
    public class FichaDeEstoqueDTO
    {
    }
}
