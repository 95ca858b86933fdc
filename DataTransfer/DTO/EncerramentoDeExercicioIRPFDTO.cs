/*
 * EncerramentoDeExercicioIRPFDTO declares no members and carries no values.
 */
namespace DataTransfer.DTO
{
    public class EncerramentoDeExercicioIRPFDTO
    {
    }
}
