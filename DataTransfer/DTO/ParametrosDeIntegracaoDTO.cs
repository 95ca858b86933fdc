namespace DataTransfer.DTO
{
    /// <summary>Parâmetros de uma integração com um servidor de abastecimentos.</summary>
    public class ParametrosDeIntegracaoDTO
    {
        public bool IsIntegracaoAtiva { get; set; }
        public string EnderecoDoServidor { get; set; }
        public string Token { get; set; }
        public int? IdContaContabilConsumo { get; set; }
        public int? IdCentroDeCustosConsumo { get; set; }
    }
}
