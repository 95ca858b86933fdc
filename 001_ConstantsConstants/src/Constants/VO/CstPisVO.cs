using System.Collections.Generic;
using System.Linq;

namespace Constants.VO
{
    /// <summary>Código de situação tributária do PIS.</summary>
    public class CstPisVO
    {
        public string Codigo { get; private set; }

        private CstPisVO(string codigo)
        {
            Codigo = codigo;
        }

        public static readonly CstPisVO AliquotaNormalOperacaoTributavel01 = new CstPisVO("01");
        public static readonly CstPisVO AliquotaNormalOperacaoTributavelNcmExterceoes02 = new CstPisVO("02");
        public static readonly CstPisVO CalculoPelaQuantidadeDeProdutos03 = new CstPisVO("03");
        public static readonly CstPisVO OperacaoIsenta04 = new CstPisVO("04");
        public static readonly CstPisVO OperacaoComSuspensao05 = new CstPisVO("05");
        public static readonly CstPisVO OperacaoAliquotaZero06 = new CstPisVO("06");
        public static readonly CstPisVO OperacaoSemIncidencia07 = new CstPisVO("07");
        public static readonly CstPisVO OutrasOperacoesDeSaida08 = new CstPisVO("08");
        public static readonly CstPisVO ExigibilidadeSuspensaPisCobradoDeSubstituicaoTributaria09 = new CstPisVO("09");
        public static readonly CstPisVO OperacaoDeAquisicaoComDireitoACredito50 = new CstPisVO("50");
        public static readonly CstPisVO OutrasOperacoesDeEntrada98 = new CstPisVO("98");
        public static readonly CstPisVO OutrasOperacoes99 = new CstPisVO("99");

        public static List<CstPisVO> Todos()
        {
            return new List<CstPisVO> { AliquotaNormalOperacaoTributavel01, AliquotaNormalOperacaoTributavelNcmExterceoes02, CalculoPelaQuantidadeDeProdutos03, OperacaoIsenta04, OperacaoComSuspensao05, OperacaoAliquotaZero06, OperacaoSemIncidencia07, OutrasOperacoesDeSaida08, ExigibilidadeSuspensaPisCobradoDeSubstituicaoTributaria09, OperacaoDeAquisicaoComDireitoACredito50, OutrasOperacoesDeEntrada98, OutrasOperacoes99 };
        }

        public static List<string> Codigos()
        {
            return Todos().Select(c => c.Codigo).ToList();
        }
    }
}
