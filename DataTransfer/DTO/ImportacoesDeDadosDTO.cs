/*
 * Declares a public class with no members; it holds no data.
 */
namespace DataTransfer.DTO
{
    public class ImportacoesDeDadosDTO
    {
    }
}
