namespace DataTransfer.DTO
{
    public class ApiResponseDTO
    {
        public bool IsSucesso { get; set; }

        /// <summary>Resultado serializado em JSON.</summary>
        public string Dados { get; set; }

        public string Mensagem { get; set; }

        /// <summary>Resultado binário (um PDF).</summary>
        public byte[] DadosAsByteArray { get; set; }
    }
}
