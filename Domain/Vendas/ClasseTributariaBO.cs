namespace Domain.Vendas
{
    /// <summary>Classe tributária do IBS/CBS (cClassTrib) de uma situação tributária.</summary>
    public class ClasseTributariaBO : BasicBO
    {
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public int? IdSituacaoTributaria { get; set; }
    }
}
