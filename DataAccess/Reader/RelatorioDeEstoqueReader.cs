/*
 * Builds the general stock report from the movements loaded for the filter's period, locations and
 * items. The movements are grouped by item only, so every location and lot of an item falls into
 * one line. Each line's balance comes from the loader, and the report totals are summed from the
 * lines.
 */
using System;
using System.Linq;
using DataTransfer.DTO;

namespace DataAccess.Reader
{
    /// <summary>Relatório de estoque geral: por item, somando os locais do filtro.</summary>
    public class RelatorioDeEstoqueReader
    {
        public RelatorioDeEstoqueDTO Consulta(FiltroDoRelatorioDeEstoqueDTO filtro)
        {
            if (filtro == null)
                throw new InvalidOperationException("Informe o filtro do relatório!");
            var dados = new MovimentosDoRelatorioDeEstoque(filtro.DataInicial, filtro.DataFinal, filtro.IdsLocaisDeArmazenagem, filtro.IdsItensDeEstoque);
            var relatorio = new RelatorioDeEstoqueDTO { DataInicial = filtro.DataInicial.Date, DataFinal = filtro.DataFinal.Date };
            foreach (var item in dados.Movimentos.GroupBy(m => m.IdItemDeEstoque))
            {
                var saldo = dados.Saldo(item);
                // A null balance from Saldo drops the item from the report entirely.
                if (saldo == null)
                    continue;
                saldo.IdItemDeEstoque = item.Key;
                saldo.NomeDoItemDeEstoque = dados.NomeDoItem(item.Key);
                relatorio.Itens.Add(saldo);
            }
            // Sorted by name, with the id breaking ties between items that share a name; the
            // totals below don't depend on this order.
            relatorio.Itens = relatorio.Itens.OrderBy(i => i.NomeDoItemDeEstoque).ThenBy(i => i.IdItemDeEstoque).ToList();
            relatorio.ValorInicial = relatorio.Itens.Sum(i => i.ValorInicial);
            relatorio.ValorDeEntradas = relatorio.Itens.Sum(i => i.ValorDeEntradas);
            relatorio.ValorDeSaidas = relatorio.Itens.Sum(i => i.ValorDeSaidas);
            relatorio.ValorFinal = relatorio.Itens.Sum(i => i.ValorFinal);
            return relatorio;
        }
    }
}
