/*
 * Optional criteria for outbound invoices: company, state registration, customer, a date range and
 * a SituacaoNFe string.
 */
using System;

namespace DataTransfer.DTO
{
    public class FiltroDeNotasFiscaisDeSaidaDTO
    {
        public int? IdEmpresa { get; set; }
        public int? IdInscricaoEstadual { get; set; }
        public int? IdCliente { get; set; }
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        public string SituacaoNFe { get; set; }
    }
}
