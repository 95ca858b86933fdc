using DataTransfer.DTO;

namespace Domain
{
    /// <summary>
    /// Parâmetros (uma linha por banco) de uma integração com um servidor de abastecimentos: o
    /// endereço e o token do servidor, se a sincronização agendada está ativa e a conta e o centro
    /// de custos em que o consumo é lançado.
    /// </summary>
    public class ParametrosDeIntegracaoBO : BasicBO
    {
        public bool IsIntegracaoAtiva { get; set; }
        public string EnderecoDoServidor { get; set; }
        public string Token { get; set; }
        public int? IdContaContabilConsumo { get; set; }
        public int? IdCentroDeCustosConsumo { get; set; }

        protected void Atualiza(ParametrosDeIntegracaoDTO dto)
        {
            IsIntegracaoAtiva = dto.IsIntegracaoAtiva;
            EnderecoDoServidor = dto.EnderecoDoServidor?.Trim();
            Token = dto.Token;
            IdContaContabilConsumo = dto.IdContaContabilConsumo;
            IdCentroDeCustosConsumo = dto.IdCentroDeCustosConsumo;
        }

        protected T GeraDTO<T>() where T : ParametrosDeIntegracaoDTO, new()
        {
            return new T
            {
                IsIntegracaoAtiva = IsIntegracaoAtiva,
                EnderecoDoServidor = EnderecoDoServidor,
                Token = Token,
                IdContaContabilConsumo = IdContaContabilConsumo,
                IdCentroDeCustosConsumo = IdCentroDeCustosConsumo
            };
        }
    }
}
