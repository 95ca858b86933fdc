/*
 * Plain data holder for one item's IBS and CBS, with no behavior of its own. Every amount is a
 * nullable decimal, so an absent value stays distinct from zero. NotaFiscalDeSaidaBO.IBSCBSTot
 * sums only some of these fields across the items, counting null as zero; the others stay per
 * item.
 */
namespace Domain.Vendas
{
    /// <summary>
    /// IBS e CBS de um item de nota fiscal de saída: situação e classe tributárias (e as da tributação
    /// regular), bases, alíquotas e valores; os valores não informados ficam nulos.
    /// </summary>
    public class IbsCbsBO
    {
        public SituacaoTributariaBO SituacaoTributaria { get; set; }
        public ClasseTributariaBO ClasseTributaria { get; set; }
        public SituacaoTributariaBO SituacaoTributariaRegular { get; set; }
        public ClasseTributariaBO ClasseTributariaRegular { get; set; }
        public string CodigoCredPresOper { get; set; }
        public string TipoCredPresIbsZfm { get; set; }
        /// <summary>
        /// Totalled into the note's VBCIBSCBS.
        /// </summary>
        public decimal? ValorBcIbsCbs { get; set; }
        public decimal? AliquotaIbsUf { get; set; }
        public decimal? PercDiferimentoIbsUf { get; set; }
        /// <summary>
        /// ValorDiferimentoIbsUf, ValorDevolucaoTributoIbsUf and ValorIbsUf are the UF amounts
        /// summed into the GIBSUF totals; the rates and percentages beside them are never totalled.
        /// </summary>
        public decimal? ValorDiferimentoIbsUf { get; set; }
        public decimal? ValorDevolucaoTributoIbsUf { get; set; }
        public decimal? PercReducaoAliquotaIbsUf { get; set; }
        public decimal? AliquotaEfetivaIbsUf { get; set; }
        public decimal? ValorIbsUf { get; set; }
        public decimal? AliquotaIbsMunicipio { get; set; }
        public decimal? PercDiferimentoIbsMunicipio { get; set; }
        /// <summary>
        /// The municipal amounts feed GIBSMun the same way the UF amounts feed GIBSUF.
        /// </summary>
        public decimal? ValorDiferimentoIbsMunicipio { get; set; }
        public decimal? ValorDevolucaoTributoIbsMunicipio { get; set; }
        public decimal? PercReducaoAliquotaIbsMunicipio { get; set; }
        public decimal? AliquotaEfetivaIbsMunicipio { get; set; }
        public decimal? ValorIbsMunicipio { get; set; }
        /// <summary>
        /// Summed on its own into VIBS; nothing here derives it from the UF and municipal parts.
        /// </summary>
        public decimal? ValorIbs { get; set; }
        public decimal? AliquotaCbs { get; set; }
        public decimal? PercDiferimentoCbs { get; set; }
        /// <summary>
        /// The CBS amounts (deferral, returned tax and value) feed GCBS, while the CBS rates stay
        /// per item.
        /// </summary>
        public decimal? ValorDiferimentoCbs { get; set; }
        public decimal? ValorDevolucaoTributoCbs { get; set; }
        public decimal? PercReducaoAliquotaCbs { get; set; }
        public decimal? AliquotaEfetivaCbs { get; set; }
        public decimal? ValorCbs { get; set; }
        /// <summary>
        /// Regular-taxation rates and values appear in no note total.
        /// </summary>
        public decimal? AliquotaRegularIbsUf { get; set; }
        public decimal? ValorRegularIbsUf { get; set; }
        public decimal? AliquotaRegularIbsMunicipio { get; set; }
        public decimal? ValorRegularIbsMunicipio { get; set; }
        public decimal? AliquotaRegularCbs { get; set; }
        public decimal? ValorRegularCbs { get; set; }
        /// <summary>
        /// Of the presumed-credit group, only ValorCredPres and ValorCredPresCondSus for IBS and
        /// CBS are totalled; the base and percentages stay on the item.
        /// </summary>
        public decimal? ValorBcCredPresOper { get; set; }
        public decimal? PercCredPresIbs { get; set; }
        public decimal? ValorCredPresIbs { get; set; }
        public decimal? ValorCredPresCondSusIbs { get; set; }
        public decimal? PercCredPresCbs { get; set; }
        public decimal? ValorCredPresCbs { get; set; }
        public decimal? ValorCredPresCondSusCbs { get; set; }
        /// <summary>
        /// None of the monophasic fields, including the retention, retained and deferred ones,
        /// enters IBSCBSTot.
        /// </summary>
        public decimal? QBcMonofasia { get; set; }
        public decimal? AliquotaAdRemIbs { get; set; }
        public decimal? AliquotaAdRemCbs { get; set; }
        public decimal? ValorIbsMonofasico { get; set; }
        public decimal? ValorCbsMonofasica { get; set; }
        public decimal? QBcMonofasiaRetencao { get; set; }
        public decimal? AliquotaAdRemIbsRetencao { get; set; }
        public decimal? ValorIbsMonofasicoRetencao { get; set; }
        public decimal? AliquotaAdRemCbsRetencao { get; set; }
        public decimal? ValorCbsMonofasicaRetencao { get; set; }
        public decimal? QBcMonofasiaRetida { get; set; }
        public decimal? AliquotaAdRemIbsRetida { get; set; }
        public decimal? ValorIbsMonofasicoRetido { get; set; }
        public decimal? AliquotaAdRemCbsRetida { get; set; }
        public decimal? ValorCbsMonofasicaRetida { get; set; }
        public decimal? PercDiferimentoIbsMonofasia { get; set; }
        public decimal? ValorIbsMonofasicoDiferido { get; set; }
        public decimal? PercDiferimentoCbsMonofasia { get; set; }
        public decimal? ValorCbsMonofasicaDiferida { get; set; }
        public decimal? ValorTotalIbsMonofasicoItem { get; set; }
        public decimal? ValorTotalCbsMonofasicaItem { get; set; }
        /// <summary>
        /// The transferred values and ValorCredPresIbsZfm are likewise kept per item only.
        /// </summary>
        public decimal? ValorIbsTransferido { get; set; }
        public decimal? ValorCbsTransferido { get; set; }
        public decimal? ValorCredPresIbsZfm { get; set; }
    }
}
