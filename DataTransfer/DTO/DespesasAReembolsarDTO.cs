/*
 * DespesasAReembolsarDTO has an empty body and no properties at all.
 */
namespace DataTransfer.DTO
{
    public class DespesasAReembolsarDTO
    {
    }
}
