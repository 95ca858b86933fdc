/*
 * ExportacaoIRPFDTO is declared without properties, fields or methods of any kind.
 */
namespace DataTransfer.DTO
{
    public class ExportacaoIRPFDTO
    {
    }
}
