/*
 * Declares ArvoreDeExportacoesDeDadosDTO with no properties, fields or methods.
 */
namespace DataTransfer.DTO
{
    public class ArvoreDeExportacoesDeDadosDTO
    {
    }
}
