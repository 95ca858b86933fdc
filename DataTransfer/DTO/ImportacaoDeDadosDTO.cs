/*
 * Declares a public class with no members, so instances carry nothing.
 */
namespace DataTransfer.DTO
{
    public class ImportacaoDeDadosDTO
    {
    }
}
