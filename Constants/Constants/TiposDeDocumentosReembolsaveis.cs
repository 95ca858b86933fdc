/*
 * Codes for the kinds of reimbursable documents: a national DFe, another fiscal document or a
 * non-fiscal one. Itens returns them in a new list in that order.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class TiposDeDocumentosReembolsaveis
    {
        public const string DFeNacional = "DFeNacional";
        public const string OutroDocFiscal = "OutroDocFiscal";
        public const string OutroDocNaoFiscal = "OutroDocNaoFiscal";

        public static List<string> Itens
        {
            get
            {
                return new List<string> { DFeNacional, OutroDocFiscal, OutroDocNaoFiscal };
            }
        }
    }
}
