namespace Domain.ContabilidadeGerencial
{
    /// <summary>Conta do plano de contas.</summary>
    public class ContaContabilBO : BasicBO
    {
        public string Classificacao { get; set; }
        public string Nome { get; set; }
    }
}
