namespace DataTransfer.DTO
{
    public class LCDPRDTO
    {
    }
}
