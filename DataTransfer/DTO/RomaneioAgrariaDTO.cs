namespace DataTransfer.DTO
{
    /// <summary>Romaneio enviado pela cooperativa: o número do ticket e, quando já recebido aqui, o Id da carga.</summary>
    public class RomaneioAgrariaDTO
    {
        public int Id { get; set; }

        public string NumeroDoTicket { get; set; }
    }
}
