/*
 * Optional criteria for listing MDFes: state registration, a date range and a situation string.
 */
using System;

namespace DataTransfer.DTO
{
    public class FiltroDeMDFesDTO
    {
        public int? IdInscricaoEstadual { get; set; }
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        public string Situacao { get; set; }
    }
}
