namespace DataTransfer.DTO
{
    public class FiltroDoLCDPRDTO
    {
    }
}
