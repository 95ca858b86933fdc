/*
 * Declares ArquivoDeOrdemDeServicoFrotasDTO as an empty class holding no data.
 */
namespace DataTransfer.DTO
{
    public class ArquivoDeOrdemDeServicoFrotasDTO
    {
    }
}
