/*
 * DemonstrativoDeResultadoIRPFDTO is an empty class carrying no data.
 */
namespace DataTransfer.DTO
{
    public class DemonstrativoDeResultadoIRPFDTO
    {
    }
}
