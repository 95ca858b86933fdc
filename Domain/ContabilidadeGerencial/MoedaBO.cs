namespace Domain.ContabilidadeGerencial
{
    /// <summary>Moeda; a de Id 1 é a moeda corrente.</summary>
    public class MoedaBO : BasicBO
    {
        public string Nome { get; set; }
        public string Simbolo { get; set; }
    }
}
