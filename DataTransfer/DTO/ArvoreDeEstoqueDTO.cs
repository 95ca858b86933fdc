/*
 * ArvoreDeEstoqueDTO is declared with no members and holds no values.
 */
namespace DataTransfer.DTO
{
    public class ArvoreDeEstoqueDTO
    {
    }
}
