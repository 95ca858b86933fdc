namespace Domain.ContabilidadeGerencial
{
    /// <summary>País, com o código da Receita Federal.</summary>
    public class PaisBO : BasicBO
    {
        public string Nome { get; set; }
        public string CodigoRFB { get; set; }
    }
}
