/*
 * Flat row for one partida of a lancamento. It holds display text for the company, account,
 * client/supplier, cost allocation and plot instead of their Ids. It has no logic, so ValorTotal
 * stays consistent only if whoever fills the row keeps it so.
 */
using System;

namespace DataAccess.DBView
{
    /// <summary>Uma partida de um lançamento contábil, com os nomes do que ela referencia.</summary>
    public class BILancamentoContabilDBView
    {
        public int IdLancamento { get; set; }
        public DateTime DataReferencia { get; set; }
        public string Historico { get; set; }
        public string ComplementoDoHistorico { get; set; }
        public string NumeroDocumento { get; set; }
        public string Origem { get; set; }
        public int IdOrigem { get; set; }
        public string RazaoSocialEmpresa { get; set; }
        public string NomeFantasiaEmpresa { get; set; }
        public string AnoAgricola { get; set; }
        public string Classificacao { get; set; }
        public string ContaContabil { get; set; }
        /// <summary>
        /// Nullable, so a row may come without a reduced code.
        /// </summary>
        public int? CodigoReduzido { get; set; }
        public string RazaoSocialClifor { get; set; }
        public string NomeFantasiaClifor { get; set; }
        public string UnidadeDeNegocio { get; set; }
        public string CentroDeCusto { get; set; }
        public string Fazenda { get; set; }
        public string Talhao { get; set; }
        public string Cultura { get; set; }
        public string Safra { get; set; }
        public string Variedade { get; set; }
        public decimal? AreaLavoura { get; set; }

        /// <summary>Débito − crédito.</summary>
        public decimal ValorTotal { get; set; }
        /// <summary>
        /// Example of the ValorTotal rule: debit 0 and credit 80 give -80, and debit 150 and credit
        /// 0 give 150.
        /// </summary>
        public decimal ValorDebito { get; set; }
        public decimal ValorCredito { get; set; }
    }
}
