/*
 * The COFINS tax situation codes as single instances, with a helper that lists their code strings.
 */
using System.Collections.Generic;
using System.Linq;

namespace Constants.VO
{
    /// <summary>Situações tributárias da COFINS.</summary>
    public class CstCofinsVO
    {
        public static readonly CstCofinsVO AliquotaNormalCstTributaveis01 = new CstCofinsVO("01");
        public static readonly CstCofinsVO AliquotaNormalCstComSuspensao02 = new CstCofinsVO("02");
        public static readonly CstCofinsVO CalculoPelaQuantidadeDeProdutos03 = new CstCofinsVO("03");
        public static readonly CstCofinsVO OperacaoIsentaDaContCofins04 = new CstCofinsVO("04");
        public static readonly CstCofinsVO OperacaoComSuspensaoDaContCofins05 = new CstCofinsVO("05");
        public static readonly CstCofinsVO OperacaoComAliqNula06 = new CstCofinsVO("06");
        public static readonly CstCofinsVO OperacaoSemIncidenciaDaContCofins07 = new CstCofinsVO("07");
        public static readonly CstCofinsVO OutrasOperacoesCofins08 = new CstCofinsVO("08");
        public static readonly CstCofinsVO ExigibilidadSuspensaCofinsDetermSubstTrib09 = new CstCofinsVO("09");

        public string Codigo { get; }

        /// <summary>
        /// Private, so the nine static fields are the only instances.
        /// </summary>
        private CstCofinsVO(string codigo)
        {
            Codigo = codigo;
        }

        /// <summary>
        /// Builds the list in field order, projects each code and drops repeats with Distinct. A
        /// new list is returned on every call, so callers may change it freely.
        /// </summary>
        public static List<string> Codigos()
        {
            return new List<CstCofinsVO> { AliquotaNormalCstTributaveis01, AliquotaNormalCstComSuspensao02, CalculoPelaQuantidadeDeProdutos03, OperacaoIsentaDaContCofins04, OperacaoComSuspensaoDaContCofins05, OperacaoComAliqNula06, OperacaoSemIncidenciaDaContCofins07, OutrasOperacoesCofins08, ExigibilidadSuspensaCofinsDetermSubstTrib09 }.Select(c => c.Codigo).Distinct().ToList();
        }
    }
}
