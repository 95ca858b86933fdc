/*
 * Declares AlteracaoDeVencimentoDeFaturavelDTO with an empty body and no state whatsoever.
 */
namespace DataTransfer.DTO
{
    public class AlteracaoDeVencimentoDeFaturavelDTO
    {
    }
}
