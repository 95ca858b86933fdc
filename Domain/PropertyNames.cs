/*
 * String constants, each equal to its own name, so property-change notices and their listeners
 * share one spelling instead of repeating literals.
 */
namespace Domain
{
    /// <summary>
    /// Nomes das propriedades avisados em OnPropertyChanged.
    /// </summary>
    public class PropertyNames
    {
        /// <summary>
        /// Renaming a constant without changing its value, or the reverse, leaves the notice and
        /// any listener on the old string out of step.
        /// </summary>
        public const string Nome = "Nome";
        public const string ForaDoEstado = "ForaDoEstado";
        public const string UtilizavelEmNFSe = "UtilizavelEmNFSe";
        public const string UtilizavelEmCTe = "UtilizavelEmCTe";
        public const string CreditoIcms = "CreditoIcms";
        public const string CreditoIcmsST = "CreditoIcmsST";
        public const string CreditoIpi = "CreditoIpi";
        public const string Natureza = "Natureza";
        public const string IdContaCorrente = "IdContaCorrente";
        public const string IdUsuario = "IdUsuario";
        public const string IdEmpresa = "IdEmpresa";
        public const string Sigla = "Sigla";
        /// <summary>
        /// The CSRT entries come in pairs: an id and a value for each of the homologação and
        /// produção environments.
        /// </summary>
        public const string IdCsrtNFeHomologacao = "IdCsrtNFeHomologacao";
        public const string IdCsrtNFeProducao = "IdCsrtNFeProducao";
        public const string CsrtNFeHomologacao = "CsrtNFeHomologacao";
        public const string CsrtNFeProducao = "CsrtNFeProducao";
        public const string IdTaxa = "IdTaxa";
        public const string DataDeReferencia = "DataDeReferencia";
        public const string Valor = "Valor";
    }
}
