namespace Domain.Integracao
{
    /// <summary>Token de um sistema externo, guardado no banco central: dá acesso ao banco do escritório que nomeia.</summary>
    public class TokenDeAutenticacaoBO : BasicBO
    {
        public string Token { get; set; }
        public string NomeDoBancoDeDados { get; set; }
    }
}
