/*
 * Holds a start and end date; the parameterless constructor leaves both at DateTime.MinValue, and
 * nothing here checks their order.
 */
using System;

namespace DataTransfer.DTO
{
    public class BasicPeriodoDTO
    {
        public DateTime DataInicial { get; set; }

        public DateTime DataFinal { get; set; }

        public BasicPeriodoDTO()
        {
        }

        public BasicPeriodoDTO(DateTime dataInicial, DateTime dataFinal)
        {
            DataInicial = dataInicial;
            DataFinal = dataFinal;
        }
    }
}
