/*
 * Holds optional criteria for querying delivery confirmations: company, customer, sales contract
 * and a date range.
 */
using System;

namespace DataTransfer.DTO
{
    public class FiltroDeConfirmacoesDeEntregaDTO
    {
        public int? IdEmpresa { get; set; }
        public int? IdCliente { get; set; }
        public int? IdContratoDeVenda { get; set; }
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
    }
}
