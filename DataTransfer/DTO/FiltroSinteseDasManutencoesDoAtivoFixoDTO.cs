/*
 * Declares a public class with no members, so it holds no criteria.
 */
namespace DataTransfer.DTO
{
    public class FiltroSinteseDasManutencoesDoAtivoFixoDTO
    {
    }
}
