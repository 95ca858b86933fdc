/*
 * The outer class has no members; its nested ValorDTO holds one rate's value on a reference date.
 */
using System;

namespace DataTransfer.DTO
{
    public class ValoresDeTaxaReferencialDTO
    {
        public class ValorDTO
        {
            public int IdTaxa { get; set; }
            public DateTime DataDeReferencia { get; set; }
            public decimal Valor { get; set; }
        }
    }
}
