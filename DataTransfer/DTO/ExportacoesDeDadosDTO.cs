/*
 * Declares ExportacoesDeDadosDTO as an empty class holding no values.
 */
namespace DataTransfer.DTO
{
    public class ExportacoesDeDadosDTO
    {
    }
}
