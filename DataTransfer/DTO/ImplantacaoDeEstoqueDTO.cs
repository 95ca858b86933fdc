/*
 * Declares a public class with no members; it carries no fields.
 */
namespace DataTransfer.DTO
{
    public class ImplantacaoDeEstoqueDTO
    {
    }
}
