namespace Domain.view
{
    /// <summary>Movimentação de grãos de um item num local no ano agrícola e safra: recebido, embarcado e saldo, em kg.</summary>
    public class ViewMovimentacaoDeGraos
    {
        public int IdItemDeEstoque { get; set; }
        public string NomeDoItemDeEstoque { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public string NomeDoLocalDeArmazenagem { get; set; }
        public decimal Recebido { get; set; }
        public decimal EntradasPorRomaneio { get; set; }
        public decimal SaidasPorRomaneio { get; set; }
        public decimal Saldo { get; set; }
    }
}
