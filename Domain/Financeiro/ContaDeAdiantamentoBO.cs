namespace Domain.Financeiro
{
    /// <summary>Conta de adiantamentos de uma empresa a um titular (fornecedor), ligada a uma conta contábil.</summary>
    public class ContaDeAdiantamentoBO : BasicBO
    {
        public bool Ativa { get; set; }
        public int IdContaContabil { get; set; }
        public int IdEmpresa { get; set; }
        public int? IdTitular { get; set; }
        public string Nome { get; set; }
    }
}
