/*
 * Derives from ParametrosDeIntegracaoDTO and adds no members of its own.
 */
namespace DataTransfer.DTO
{
    public class ParametrosDeIntegracaoNuntecDTO : ParametrosDeIntegracaoDTO
    {
    }
}
