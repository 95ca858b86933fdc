/*
 * Optional criteria for outbound invoice item reports: company, customer, stock item and a date
 * range.
 */
using System;

namespace DataTransfer.DTO
{
    public class FiltroDoRelatorioDeItensDeNotasFiscaisDeSaidaDTO
    {
        public int? IdEmpresa { get; set; }
        public int? IdCliente { get; set; }
        public int? IdItemDeEstoque { get; set; }
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
    }
}
