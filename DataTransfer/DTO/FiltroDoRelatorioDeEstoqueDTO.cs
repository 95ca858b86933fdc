using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>
    /// Filtro dos relatórios de estoque geral e por local: o período e, quando informados, os locais
    /// e os itens (listas vazias ou nulas = todos).
    /// </summary>
    public class FiltroDoRelatorioDeEstoqueDTO
    {
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public List<int> IdsLocaisDeArmazenagem { get; set; }
        public List<int> IdsItensDeEstoque { get; set; }
    }
}
