/*
 * Declares DetalhesDasManutencoesDoAtivoFixoDTO as a class with no members.
 */
namespace DataTransfer.DTO
{
    public class DetalhesDasManutencoesDoAtivoFixoDTO
    {
    }
}
