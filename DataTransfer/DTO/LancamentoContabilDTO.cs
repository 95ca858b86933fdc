/*
 * Accounting entry with origin text, reference date and history, plus PartidaDTO lines that each
 * hold debit and credit values for a ledger account and optional cost center.
 */
using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    public class LancamentoContabilDTO
    {
        public int Id { get; set; }
        public string Origem { get; set; }
        public DateTime DataReferencia { get; set; }
        public string Historico { get; set; }
        /// <summary>
        /// No initializer, so the list is null until assigned.
        /// </summary>
        public List<PartidaDTO> Partidas { get; set; }

        public class PartidaDTO
        {
            public int IdContaContabil { get; set; }
            public int? IdCentroDeCusto { get; set; }
            public decimal ValorDebito { get; set; }
            public decimal ValorCredito { get; set; }
        }
    }
}
