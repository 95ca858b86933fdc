/*
 * Flat result row for one plot in an agricultural year and season: identity text, planting window,
 * area and production, then revenue, cost and margin totals. It has no logic, so no relation
 * between the totals, such as net revenue against gross revenue minus deductions, is enforced
 * here.
 */
using System;

namespace DataAccess.DBView
{
    /// <summary>Resultado de uma lavoura (talhão) num ano agrícola e safra.</summary>
    public class BalancoDeLavouraDBView
    {
        public string AnoAgricola { get; set; }
        public string Safra { get; set; }
        public string CodigoDoTalhao { get; set; }
        public string NomeDaFazenda { get; set; }
        public string NomeDaCultura { get; set; }
        public string NomeDaVariedade { get; set; }
        /// <summary>
        /// Both planting dates and the production are nullable, so a plot may have none of them
        /// recorded. The non-nullable area and money totals default to 0.
        /// </summary>
        public DateTime? DataDePlantioInicial { get; set; }
        public DateTime? DataDePlantioFinal { get; set; }
        public decimal AreaDaLavoura { get; set; }
        public decimal? ProducaoDaLavoura { get; set; }
        public decimal Produtividade { get; set; }
        public decimal ReceitaBruta { get; set; }
        public decimal DeducoesDasReceitas { get; set; }
        public decimal ReceitaLiquida { get; set; }
        public decimal CustosVariaveis { get; set; }
        public decimal CustosFixos { get; set; }
        public decimal CustoTotal { get; set; }
        public decimal MargemDeContribuicao { get; set; }
        public decimal MargemLiquida { get; set; }
    }
}
