namespace Domain.ContabilidadeGerencial
{
    /// <summary>Unidade de negócio; as unidades raiz (sem unidade mãe) são os centros de investimento.</summary>
    public class UnidadeDeNegocioBO : BasicBO
    {
        public string Nome { get; set; }
        public int? IdUnidadeMae { get; set; }
        public bool Ativa { get; set; } = true;
    }
}
