/*
 * Builds the stock report by item and location from MovimentosDoRelatorioDeEstoque. Movements are
 * grouped by item for the item total, then within the item by location and lot for the detail
 * lines. Every balance comes from dados.Saldo, and a null result drops that item or line. Items
 * are sorted by name and then id; lines by location name, location id and lot number.
 */
using System;
using System.Linq;
using DataTransfer.DTO;

namespace DataAccess.Reader
{
    /// <summary>Relatório de estoque por item e local: em cada item, o total e uma linha por local e lote.</summary>
    public class RelatorioDeEstoquePorItemELocalReader
    {
        public RelatorioDeEstoquePorItemELocalDTO Consulta(FiltroDoRelatorioDeEstoquePorItemELocalDTO filtro)
        {
            // The filter is required, since its dates and id lists drive the movements read below.
            if (filtro == null)
                throw new InvalidOperationException("Informe o filtro do relatório!");
            var dados = new MovimentosDoRelatorioDeEstoque(filtro.DataInicial, filtro.DataFinal, filtro.IdsLocaisDeArmazenagem, filtro.IdsItensDeEstoque);
            var relatorio = new RelatorioDeEstoquePorItemELocalDTO { DataInicial = filtro.DataInicial.Date, DataFinal = filtro.DataFinal.Date };
            foreach (var movimentosDoItem in dados.Movimentos.GroupBy(m => m.IdItemDeEstoque))
            {
                // A null total skips the whole item, including its lines.
                var total = dados.Saldo(movimentosDoItem);
                if (total == null)
                    continue;
                var item = new RelatorioDeEstoquePorItemELocalDTO.ItemDTO { IdItemDeEstoque = movimentosDoItem.Key, NomeDoItemDeEstoque = dados.NomeDoItem(movimentosDoItem.Key), Total = total };
                // The total keeps only the item's id and name; its location and lot fields are not
                // set.
                total.IdItemDeEstoque = item.IdItemDeEstoque;
                total.NomeDoItemDeEstoque = item.NomeDoItemDeEstoque;
                foreach (var ficha in movimentosDoItem.GroupBy(m => new { m.IdLocalDeArmazenagem, m.IdLote }))
                {
                    // A null balance skips only this location and lot pair.
                    var saldo = dados.Saldo(ficha);
                    if (saldo == null)
                        continue;
                    saldo.IdItemDeEstoque = item.IdItemDeEstoque;
                    saldo.NomeDoItemDeEstoque = item.NomeDoItemDeEstoque;
                    saldo.IdLocalDeArmazenagem = ficha.Key.IdLocalDeArmazenagem;
                    saldo.NomeDoLocalDeArmazenagem = dados.NomeDoLocal(ficha.Key.IdLocalDeArmazenagem);
                    saldo.IdLote = ficha.Key.IdLote;
                    saldo.NumeroDoLote = dados.NumeroDoLote(ficha.Key.IdLote);
                    item.Locais.Add(saldo);
                }
                // Ties on location name are broken by id, so locations with the same name stay
                // separate and in a fixed order.
                item.Locais = item.Locais.OrderBy(l => l.NomeDoLocalDeArmazenagem).ThenBy(l => l.IdLocalDeArmazenagem).ThenBy(l => l.NumeroDoLote).ToList();
                relatorio.Itens.Add(item);
            }
            relatorio.Itens = relatorio.Itens.OrderBy(i => i.NomeDoItemDeEstoque).ThenBy(i => i.IdItemDeEstoque).ToList();
            return relatorio;
        }
    }
}
