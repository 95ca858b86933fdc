/*
 * Declares an empty class, so an instance carries no data.
 */
namespace DataTransfer.IntegracaoFrotas
{
    public class OrdemDeServicoDTO
    {
    }
}
