/*
 * Closed set of approval states (pending, approved and rejected), each carrying a one-letter code.
 */
namespace Constants.VO
{
    /// <summary>Situação de aprovação de uma compra feita sem ordem de compra.</summary>
    public class SituacaoDeAprovacaoVO
    {
        public string Codigo { get; private set; }

        /// <summary>
        /// Private, so callers use the three static instances instead of building new states.
        /// </summary>
        private SituacaoDeAprovacaoVO(string codigo)
        {
            Codigo = codigo;
        }

        public static readonly SituacaoDeAprovacaoVO Pendente = new SituacaoDeAprovacaoVO("P");
        public static readonly SituacaoDeAprovacaoVO Aprovada = new SituacaoDeAprovacaoVO("A");
        public static readonly SituacaoDeAprovacaoVO Reprovada = new SituacaoDeAprovacaoVO("R");
    }
}
