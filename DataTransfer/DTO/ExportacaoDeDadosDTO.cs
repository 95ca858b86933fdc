/*
 * Declares ExportacaoDeDadosDTO with an empty body and no data at all.
 */
namespace DataTransfer.DTO
{
    public class ExportacaoDeDadosDTO
    {
    }
}
