/*
 * The ICMS tax situation codes as static instances, with a helper that lists their code strings
 * for validation or selection.
 */
using System.Collections.Generic;
using System.Linq;

namespace Constants.VO
{
    /// <summary>Situações tributárias do ICMS (CST).</summary>
    public class CstIcmsVO
    {
        public static readonly CstIcmsVO TributadaIntegralmente00 = new CstIcmsVO("00");
        public static readonly CstIcmsVO IcmsCobradoAnteriormentePorSubstituicao = new CstIcmsVO("00");
        public static readonly CstIcmsVO TributacaoMonofasica02 = new CstIcmsVO("02");
        public static readonly CstIcmsVO ComRedDaBcMaisCobCobradoAnteriormentePorSubstituicaoTributaria10 = new CstIcmsVO("10");
        public static readonly CstIcmsVO ComRedDaBc20 = new CstIcmsVO("20");
        public static readonly CstIcmsVO ComRedDaBc30 = new CstIcmsVO("30");
        public static readonly CstIcmsVO Isenta40 = new CstIcmsVO("40");
        public static readonly CstIcmsVO NaoTributada41 = new CstIcmsVO("41");
        public static readonly CstIcmsVO IcmsSuspenso50ou51sem = new CstIcmsVO("50");
        public static readonly CstIcmsVO IcmsSuspenso50ou51comRed = new CstIcmsVO("51");
        public static readonly CstIcmsVO ICMSCobradoAnteriormenteComSubtituicao60 = new CstIcmsVO("60");
        public static readonly CstIcmsVO TributacaoMonofasica61 = new CstIcmsVO("61");
        public static readonly CstIcmsVO ComRedDaBcDoIcmsProprio70 = new CstIcmsVO("70");
        public static readonly CstIcmsVO Outras90 = new CstIcmsVO("90");

        public string Codigo { get; }

        /// <summary>
        /// Private, so the static fields above are the only instances.
        /// </summary>
        private CstIcmsVO(string codigo)
        {
            Codigo = codigo;
        }

        /// <summary>
        /// Lists the fields in declaration order and projects their codes. Distinct keeps the first
        /// occurrence of each code, so the result can be shorter than the number of fields. A new
        /// list is returned on every call, so callers may change it.
        /// </summary>
        public static List<string> Codigos()
        {
            return new List<CstIcmsVO> { TributadaIntegralmente00, IcmsCobradoAnteriormentePorSubstituicao, TributacaoMonofasica02, ComRedDaBcMaisCobCobradoAnteriormentePorSubstituicaoTributaria10, ComRedDaBc20, ComRedDaBc30, Isenta40, NaoTributada41, IcmsSuspenso50ou51sem, IcmsSuspenso50ou51comRed, ICMSCobradoAnteriormenteComSubtituicao60, TributacaoMonofasica61, ComRedDaBcDoIcmsProprio70, Outras90 }.Select(c => c.Codigo).Distinct().ToList();
        }
    }
}
