using DataTransfer.DTO;

namespace Domain.Vendas
{
    /// <summary>
    /// Natureza de operação das notas de saída. Quando contabilizável, as suas contas dão o lançamento da nota:
    /// débito (clientes) e crédito (receita) pelo valor líquido, e custo contra o estoque pelo valor das saídas.
    /// </summary>
    public class NaturezaDeOperacaoBO : BasicBO
    {
        public string Descricao { get; set; }
        public bool IsContabilizavel { get; set; }
        public int? IdContaContabilDeDebito { get; set; }
        public int? IdContaContabilDeCredito { get; set; }
        public int? IdContaContabilDeCusto { get; set; }

        public void Atualiza(NaturezaDeOperacaoDTO dto)
        {
            Descricao = dto.Descricao?.Trim();
            IsContabilizavel = dto.IsContabilizavel;
            IdContaContabilDeDebito = dto.IdContaContabilDeDebito;
            IdContaContabilDeCredito = dto.IdContaContabilDeCredito;
            IdContaContabilDeCusto = dto.IdContaContabilDeCusto;
        }
    }
}
