/*
 * Declares ContagemDeAnimaisDaPecuariaDTO with no properties or methods at all.
 */
namespace DataTransfer.DTO
{
    public class ContagemDeAnimaisDaPecuariaDTO
    {
    }
}
