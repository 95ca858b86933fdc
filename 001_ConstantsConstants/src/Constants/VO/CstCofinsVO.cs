using System.Collections.Generic;
using System.Linq;

namespace Constants.VO
{
    /// <summary>Código de situação tributária da COFINS.</summary>
    public class CstCofinsVO
    {
        public string Codigo { get; private set; }

        private CstCofinsVO(string codigo)
        {
            Codigo = codigo;
        }

        public static readonly CstCofinsVO AliquotaNormalCstTributaveis01 = new CstCofinsVO("01");
        public static readonly CstCofinsVO AliquotaNormalCstComSuspensao02 = new CstCofinsVO("02");
        public static readonly CstCofinsVO CalculoPelaQuantidadeDeProdutos03 = new CstCofinsVO("03");
        public static readonly CstCofinsVO OperacaoIsentaDaContCofins04 = new CstCofinsVO("04");
        public static readonly CstCofinsVO OperacaoComSuspensaoDaContCofins05 = new CstCofinsVO("05");
        public static readonly CstCofinsVO OperacaoComAliqNula06 = new CstCofinsVO("06");
        public static readonly CstCofinsVO OperacaoSemIncidenciaDaContCofins07 = new CstCofinsVO("07");
        public static readonly CstCofinsVO OutrasOperacoesCofins08 = new CstCofinsVO("08");
        public static readonly CstCofinsVO ExigibilidadSuspensaCofinsDetermSubstTrib09 = new CstCofinsVO("09");
        public static readonly CstCofinsVO OperacaoDeAquisicaoComDireitoACredito50 = new CstCofinsVO("50");
        public static readonly CstCofinsVO OutrasOperacoesDeEntrada98 = new CstCofinsVO("98");
        public static readonly CstCofinsVO OutrasOperacoes99 = new CstCofinsVO("99");

        public static List<CstCofinsVO> Todos()
        {
            return new List<CstCofinsVO> { AliquotaNormalCstTributaveis01, AliquotaNormalCstComSuspensao02, CalculoPelaQuantidadeDeProdutos03, OperacaoIsentaDaContCofins04, OperacaoComSuspensaoDaContCofins05, OperacaoComAliqNula06, OperacaoSemIncidenciaDaContCofins07, OutrasOperacoesCofins08, ExigibilidadSuspensaCofinsDetermSubstTrib09, OperacaoDeAquisicaoComDireitoACredito50, OutrasOperacoesDeEntrada98, OutrasOperacoes99 };
        }

        public static List<string> Codigos()
        {
            return Todos().Select(c => c.Codigo).ToList();
        }
    }
}
