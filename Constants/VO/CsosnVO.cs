/*
 * The CSOSN codes as single instances, one per static field.
 */
namespace Constants.VO
{
    /// <summary>Códigos de situação da operação no Simples Nacional (CSOSN).</summary>
    public class CsosnVO
    {
        public static readonly CsosnVO Tributada101 = new CsosnVO("101");
        public static readonly CsosnVO TributadaComPermissaoDeCreditoComSt102 = new CsosnVO("102");
        public static readonly CsosnVO Tributada103 = new CsosnVO("103");
        public static readonly CsosnVO ComCobrancaPorSt201 = new CsosnVO("201");
        public static readonly CsosnVO Isenta300 = new CsosnVO("300");
        public static readonly CsosnVO Imune400 = new CsosnVO("400");
        public static readonly CsosnVO ICMSCobradoAnteriormenteComSubtituicao500 = new CsosnVO("500");
        public static readonly CsosnVO Outros900 = new CsosnVO("900");

        public string Codigo { get; }

        /// <summary>
        /// The private constructor means only the eight fields above exist, so instances can be
        /// compared by reference or by Codigo.
        /// </summary>
        private CsosnVO(string codigo)
        {
            Codigo = codigo;
        }
    }
}
