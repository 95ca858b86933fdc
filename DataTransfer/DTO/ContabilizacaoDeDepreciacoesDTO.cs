/*
 * ContabilizacaoDeDepreciacoesDTO declares no members and holds no data.
 */
namespace DataTransfer.DTO
{
    public class ContabilizacaoDeDepreciacoesDTO
    {
    }
}
