/*
 * ArvoreDeImportacoesDeDadosDTO has an empty body and carries no data.
 */
namespace DataTransfer.DTO
{
    public class ArvoreDeImportacoesDeDadosDTO
    {
    }
}
