namespace Domain.Vendas
{
    /// <summary>Situação tributária do IBS/CBS (CST) e o que ela pede na NF-e.</summary>
    public class SituacaoTributariaBO : BasicBO
    {
        public string Cst { get; set; }
        public string Descricao { get; set; }
        public bool IsIBSCBS { get; set; }
        public bool IsTransfCred { get; set; }
        public bool IsCredPresIBSZFM { get; set; }
    }
}
