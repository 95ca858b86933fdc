/*
 * Holds data only. Locais lists the locations, and each one holds its item lines in Itens along
 * with its opening, entry, exit and closing values. Both lists start as empty lists rather than
 * null, so a report with no locations, or a location with no items, can be read without null
 * checks.
 */
using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Relatório de estoque por local: em cada local, uma linha por item.</summary>
    public class RelatorioDeEstoquePorLocalDTO
    {
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public List<LocalDTO> Locais { get; set; } = new List<LocalDTO>();

        public class LocalDTO
        {
            public int IdLocalDeArmazenagem { get; set; }
            public string NomeDoLocalDeArmazenagem { get; set; }
            public List<SaldoDeEstoqueDoPeriodoDTO> Itens { get; set; } = new List<SaldoDeEstoqueDoPeriodoDTO>();

            public decimal ValorInicial { get; set; }
            public decimal ValorDeEntradas { get; set; }
            public decimal ValorDeSaidas { get; set; }
            public decimal ValorFinal { get; set; }
        }
    }
}
