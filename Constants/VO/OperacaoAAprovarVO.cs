/*
 * Codes of operations that need approval, each a single instance holding its string code.
 */
namespace Constants.VO
{
    /// <summary>Operações que pedem aprovação.</summary>
    public class OperacaoAAprovarVO
    {
        public static readonly OperacaoAAprovarVO AlteracaoDeDuplicatasDeNFDeVenda = new OperacaoAAprovarVO("ALTERACAO_DUPLICATAS_NF_VENDA");
        public static readonly OperacaoAAprovarVO VendaAInadimplente = new OperacaoAAprovarVO("VENDA_A_INADIMPLENTE");

        public string Codigo { get; }

        /// <summary>
        /// Private, so only these two instances exist.
        /// </summary>
        private OperacaoAAprovarVO(string codigo)
        {
            Codigo = codigo;
        }
    }
}
