/*
 * AlteracaoDeSituacaoDTO has no members; an instance holds no values at all.
 */
namespace DataTransfer.DTO
{
    public class AlteracaoDeSituacaoDTO
    {
    }
}
