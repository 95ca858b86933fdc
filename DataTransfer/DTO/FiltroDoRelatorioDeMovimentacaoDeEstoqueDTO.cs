using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>
    /// Filtro do relatório de movimentação de estoque: o período e, quando informados, os locais e
    /// os itens (listas vazias ou nulas = todos).
    /// </summary>
    public class FiltroDoRelatorioDeMovimentacaoDeEstoqueDTO
    {
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public List<int> IdsLocaisDeArmazenagem { get; set; }
        public List<int> IdsItensDeEstoque { get; set; }
    }
}
