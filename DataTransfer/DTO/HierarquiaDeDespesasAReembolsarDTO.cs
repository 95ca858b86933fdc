/*
 * Declares a public class with no members, so instances hold no data.
 */
namespace DataTransfer.DTO
{
    public class HierarquiaDeDespesasAReembolsarDTO
    {
    }
}
