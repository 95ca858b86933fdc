/*
 * Declares FaturamentoPorContratoDTO with no properties or methods at all.
 */
namespace DataTransfer.DTO
{
    public class FaturamentoPorContratoDTO
    {
    }
}
