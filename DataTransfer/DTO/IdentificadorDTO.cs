namespace DataTransfer.DTO
{
    public class IdentificadorDTO
    {
        public int Id { get; set; }

        public byte[] TimeStamp { get; set; }

        /// <summary>Dado que acompanha o identificador (o número dado a um documento).</summary>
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
