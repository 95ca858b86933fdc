namespace Domain.Integracao
{
    /// <summary>Sistema externo de que vêm os dados integrados.</summary>
    public class OrigemDeIntegracaoBO : BasicBO
    {
        public string Nome { get; set; }
    }
}
