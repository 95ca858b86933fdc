/*
 * Declares ConciliacaoFinanceiroIRPFDTO with an empty body and no state.
 */
namespace DataTransfer.DTO
{
    public class ConciliacaoFinanceiroIRPFDTO
    {
    }
}
