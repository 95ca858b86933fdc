/*
 * Builds the stock report by location. Movements from MovimentosDoRelatorioDeEstoque are grouped
 * by location, then by item across all lots, and each group gets its balance from dados.Saldo.
 * Locations left with no item are dropped. Each kept location sums its items' initial, incoming,
 * outgoing and final values.
 */
using System;
using System.Linq;
using DataTransfer.DTO;

namespace DataAccess.Reader
{
    /// <summary>Relatório de estoque por local: em cada local, os itens (somando os lotes).</summary>
    public class RelatorioDeEstoquePorLocalReader
    {
        public RelatorioDeEstoquePorLocalDTO Consulta(FiltroDoRelatorioDeEstoqueDTO filtro)
        {
            // The filter is required, since its dates and id lists drive the movements read below.
            if (filtro == null)
                throw new InvalidOperationException("Informe o filtro do relatório!");
            var dados = new MovimentosDoRelatorioDeEstoque(filtro.DataInicial, filtro.DataFinal, filtro.IdsLocaisDeArmazenagem, filtro.IdsItensDeEstoque);
            var relatorio = new RelatorioDeEstoquePorLocalDTO { DataInicial = filtro.DataInicial.Date, DataFinal = filtro.DataFinal.Date };
            foreach (var movimentosDoLocal in dados.Movimentos.GroupBy(m => m.IdLocalDeArmazenagem))
            {
                var local = new RelatorioDeEstoquePorLocalDTO.LocalDTO { IdLocalDeArmazenagem = movimentosDoLocal.Key, NomeDoLocalDeArmazenagem = dados.NomeDoLocal(movimentosDoLocal.Key) };
                // Grouping only by item merges every lot of that item at this location into one
                // balance.
                foreach (var item in movimentosDoLocal.GroupBy(m => m.IdItemDeEstoque))
                {
                    var saldo = dados.Saldo(item);
                    if (saldo == null)
                        continue;
                    saldo.IdLocalDeArmazenagem = local.IdLocalDeArmazenagem;
                    saldo.NomeDoLocalDeArmazenagem = local.NomeDoLocalDeArmazenagem;
                    saldo.IdItemDeEstoque = item.Key;
                    saldo.NomeDoItemDeEstoque = dados.NomeDoItem(item.Key);
                    local.Itens.Add(saldo);
                }
                // A location whose items all had a null balance is left out of the report.
                if (local.Itens.Count == 0)
                    continue;
                local.Itens = local.Itens.OrderBy(i => i.NomeDoItemDeEstoque).ThenBy(i => i.IdItemDeEstoque).ToList();
                // Location values are sums over its items, so items with final values 100 and 250
                // give a location final value of 350.
                local.ValorInicial = local.Itens.Sum(i => i.ValorInicial);
                local.ValorDeEntradas = local.Itens.Sum(i => i.ValorDeEntradas);
                local.ValorDeSaidas = local.Itens.Sum(i => i.ValorDeSaidas);
                local.ValorFinal = local.Itens.Sum(i => i.ValorFinal);
                relatorio.Locais.Add(local);
            }
            // Locations are sorted by name, with ties broken by id.
            relatorio.Locais = relatorio.Locais.OrderBy(l => l.NomeDoLocalDeArmazenagem).ThenBy(l => l.IdLocalDeArmazenagem).ToList();
            return relatorio;
        }
    }
}
