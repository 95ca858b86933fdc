/*
 * Sales order criteria; IncluirFaturados is a non-nullable bool, so it reads false when left
 * unset.
 */
using System;

namespace DataTransfer.DTO
{
    public class FiltroDePedidosDeVendaDTO
    {
        public int? IdEmpresa { get; set; }
        public int? IdCliente { get; set; }
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        public bool IncluirFaturados { get; set; }
    }
}
