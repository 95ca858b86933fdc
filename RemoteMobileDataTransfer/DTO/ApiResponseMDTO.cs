namespace RemoteMobileDataTransfer.DTO
{
    /// <summary>Resposta das rotas do aplicativo móvel.</summary>
    public class ApiResponseMDTO
    {
        public bool IsSucesso { get; set; }

        /// <summary>Resultado serializado em JSON.</summary>
        public string Dados { get; set; }

        public string Mensagem { get; set; }
    }
}
