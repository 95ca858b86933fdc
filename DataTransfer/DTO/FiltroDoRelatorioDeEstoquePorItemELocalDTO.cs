using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>
    /// Filtro do relatório de estoque por item e local: o período e, quando informados, os itens e
    /// os locais (listas vazias ou nulas = todos).
    /// </summary>
    public class FiltroDoRelatorioDeEstoquePorItemELocalDTO
    {
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public List<int> IdsItensDeEstoque { get; set; }
        public List<int> IdsLocaisDeArmazenagem { get; set; }
    }
}
