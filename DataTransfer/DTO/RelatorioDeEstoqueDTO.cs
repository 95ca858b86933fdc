using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Relatório de estoque geral: uma linha por item, somando os locais do filtro.</summary>
    public class RelatorioDeEstoqueDTO
    {
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public List<SaldoDeEstoqueDoPeriodoDTO> Itens { get; set; } = new List<SaldoDeEstoqueDoPeriodoDTO>();

        public decimal ValorInicial { get; set; }
        public decimal ValorDeEntradas { get; set; }
        public decimal ValorDeSaidas { get; set; }
        public decimal ValorFinal { get; set; }
    }
}
