/*
 * Declares a public class with no members, carrying no criteria.
 */
namespace DataTransfer.DTO
{
    public class FiltroDePesagensVacinacoesDTO
    {
    }
}
