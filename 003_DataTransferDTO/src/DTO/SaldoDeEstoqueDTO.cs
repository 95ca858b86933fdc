namespace DataTransfer.DTO
{
    public class SaldoDeEstoqueDTO
    {
    }
}
