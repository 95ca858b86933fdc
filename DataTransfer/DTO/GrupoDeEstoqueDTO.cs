/*
 * Declares a public class with no members; its instances carry no data.
 */
namespace DataTransfer.DTO
{
    public class GrupoDeEstoqueDTO
    {
    }
}
