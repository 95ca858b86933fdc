namespace DataTransfer.DTO
{
    public class IdentificadorDTO
    {
        public int Id { get; set; }

        public byte[] TimeStamp { get; set; }

        public string Dados { get; set; }

        public IdentificadorDTO()
        {
        }

        public IdentificadorDTO(int id, byte[] timeStamp)
        {
            Id = id;
            TimeStamp = timeStamp;
        }
    }
}
