namespace Domain.ContabilidadeGerencial
{
    public class PaisBO : BasicBO
    {
        /// <summary>Código do país na tabela da Receita Federal (1058 = Brasil).</summary>
        public string CodigoRFB { get; set; }
        public string Nome { get; set; }
    }
}
