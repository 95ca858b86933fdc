/*
 * The PIS tax situation codes as single instances, with a helper that lists their code strings.
 */
using System.Collections.Generic;
using System.Linq;

namespace Constants.VO
{
    /// <summary>Situações tributárias do PIS.</summary>
    public class CstPisVO
    {
        public static readonly CstPisVO AliquotaNormalOperacaoTributavel01 = new CstPisVO("01");
        public static readonly CstPisVO AliquotaNormalOperacaoTributavelNcmExterceoes02 = new CstPisVO("02");
        public static readonly CstPisVO CalculoPelaQuantidadeDeProdutos03 = new CstPisVO("03");
        public static readonly CstPisVO OperacaoIsenta04 = new CstPisVO("04");
        public static readonly CstPisVO OperacaoComSuspensao05 = new CstPisVO("05");
        public static readonly CstPisVO OperacaoAliquotaZero06 = new CstPisVO("06");
        public static readonly CstPisVO OperacaoSemIncidencia07 = new CstPisVO("07");
        public static readonly CstPisVO OutrasOperacoesDeSaida08 = new CstPisVO("08");
        public static readonly CstPisVO ExigibilidadeSuspensaPisCobradoDeSubstituicaoTributaria09 = new CstPisVO("09");

        public string Codigo { get; }

        /// <summary>
        /// Private, so the nine static fields are the only instances.
        /// </summary>
        private CstPisVO(string codigo)
        {
            Codigo = codigo;
        }

        /// <summary>
        /// Builds the list in field order, projects each code and drops repeats with Distinct. A
        /// new list is returned on every call, so callers may change it.
        /// </summary>
        public static List<string> Codigos()
        {
            return new List<CstPisVO> { AliquotaNormalOperacaoTributavel01, AliquotaNormalOperacaoTributavelNcmExterceoes02, CalculoPelaQuantidadeDeProdutos03, OperacaoIsenta04, OperacaoComSuspensao05, OperacaoAliquotaZero06, OperacaoSemIncidencia07, OutrasOperacoesDeSaida08, ExigibilidadeSuspensaPisCobradoDeSubstituicaoTributaria09 }.Select(c => c.Codigo).Distinct().ToList();
        }
    }
}
