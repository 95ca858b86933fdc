namespace Domain.Graos
{
    /// <summary>Custo estimado por kg de um produto agrícola no ano agrícola e safra: o valor da colheita que entra em estoque.</summary>
    public class CustoEstimadoDeProdutoAgricolaBO : BasicBO
    {
        public int IdItemDeEstoque { get; set; }
        public int IdAnoAgricola { get; set; }
        public string Safra { get; set; }
        public decimal CustoUnitario { get; set; }
    }
}
