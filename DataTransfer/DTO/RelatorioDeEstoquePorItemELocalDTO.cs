using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>
    /// Relatório de estoque por item e local: em cada item, o total e uma linha por local e lote.
    /// </summary>
    public class RelatorioDeEstoquePorItemELocalDTO
    {
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public List<ItemDTO> Itens { get; set; } = new List<ItemDTO>();

        public class ItemDTO
        {
            public int IdItemDeEstoque { get; set; }
            public string NomeDoItemDeEstoque { get; set; }
            public SaldoDeEstoqueDoPeriodoDTO Total { get; set; }
            public List<SaldoDeEstoqueDoPeriodoDTO> Locais { get; set; } = new List<SaldoDeEstoqueDoPeriodoDTO>();
        }
    }
}
