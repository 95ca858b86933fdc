namespace Domain.ContabilidadeGerencial
{
    /// <summary>Cliente ou fornecedor (pessoa física ou jurídica).</summary>
    public class ClienteFornecedorBO : BasicBO
    {
        public string Nome { get; set; }
    }
}
