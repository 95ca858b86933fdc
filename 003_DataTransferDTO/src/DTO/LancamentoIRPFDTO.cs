namespace DataTransfer.DTO
{
    public class LancamentoIRPFDTO
    {
    }
}
