/*
 * Declares NotaFiscalDeServicosDTO in DataTransfer.DTO, a class with no members.
 */
namespace DataTransfer.DTO
{
    public class NotaFiscalDeServicosDTO
    {
    }
}
