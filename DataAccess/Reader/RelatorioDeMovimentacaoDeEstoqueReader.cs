/*
 * Builds the stock movement report with running totals. The movements loaded for the filter are
 * grouped per card (location, item and lot), and the opening quantity and value are the signed
 * sums of the movements before the period. Each movement of the period becomes a line carrying the
 * balance after it and the average cost from MovimentosDoRelatorioDeEstoque.CustoMedio. Cards are
 * kept when they move or end with a balance, and are sorted by location, item and lot.
 */
using System;
using System.Linq;
using DataTransfer.DTO;

namespace DataAccess.Reader
{
    /// <summary>
    /// Relatório de movimentação de estoque: por ficha (local, item e lote), os movimentos do período
    /// com o saldo corrente refeito do saldo inicial.
    /// </summary>
    public class RelatorioDeMovimentacaoDeEstoqueReader
    {
        public RelatorioDeMovimentacaoDeEstoqueDTO Consulta(FiltroDoRelatorioDeMovimentacaoDeEstoqueDTO filtro)
        {
            if (filtro == null)
                throw new InvalidOperationException("Informe o filtro do relatório!");
            var dados = new MovimentosDoRelatorioDeEstoque(filtro.DataInicial, filtro.DataFinal, filtro.IdsLocaisDeArmazenagem, filtro.IdsItensDeEstoque);
            var relatorio = new RelatorioDeMovimentacaoDeEstoqueDTO { DataInicial = filtro.DataInicial.Date, DataFinal = filtro.DataFinal.Date };
            foreach (var movimentos in dados.Movimentos.GroupBy(m => m.Chave))
            {
                // The opening sums and the line loop split the same group with complementary
                // IsAnterior filters, so each movement lands on exactly one side.
                var anteriores = movimentos.Where(dados.IsAnterior).ToList();
                var ficha = new RelatorioDeMovimentacaoDeEstoqueDTO.FichaDTO
                {
                    IdLocalDeArmazenagem = movimentos.Key.IdLocalDeArmazenagem,
                    NomeDoLocalDeArmazenagem = dados.NomeDoLocal(movimentos.Key.IdLocalDeArmazenagem),
                    IdItemDeEstoque = movimentos.Key.IdItemDeEstoque,
                    NomeDoItemDeEstoque = dados.NomeDoItem(movimentos.Key.IdItemDeEstoque),
                    IdLote = movimentos.Key.IdLote,
                    NumeroDoLote = dados.NumeroDoLote(movimentos.Key.IdLote),
                    QuantidadeInicial = anteriores.Sum(m => m.IsEntrada ? m.Quantidade : -m.Quantidade),
                    ValorInicial = anteriores.Sum(m => m.IsEntrada ? m.Valor : -m.Valor)
                };
                // Entries add and exits subtract both quantity and value: an opening of 100 units
                // worth 500 followed by an exit of 30 worth 150 leaves 70 worth 350. The running
                // balance may go negative; nothing here stops it.
                decimal quantidade = ficha.QuantidadeInicial, valor = ficha.ValorInicial;
                foreach (var movimento in movimentos.Where(m => !dados.IsAnterior(m)))
                {
                    quantidade += movimento.IsEntrada ? movimento.Quantidade : -movimento.Quantidade;
                    valor += movimento.IsEntrada ? movimento.Valor : -movimento.Valor;
                    ficha.Movimentos.Add(new RelatorioDeMovimentacaoDeEstoqueDTO.MovimentoDTO
                    {
                        Id = movimento.Id,
                        Data = movimento.Data,
                        Origem = movimento.Origem,
                        IdOrigem = movimento.IdOrigem,
                        Historico = movimento.Historico,
                        IsEntrada = movimento.IsEntrada,
                        Quantidade = movimento.Quantidade,
                        Valor = movimento.Valor,
                        SaldoQuantidade = quantidade,
                        SaldoValor = valor,
                        CustoMedio = MovimentosDoRelatorioDeEstoque.CustoMedio(quantidade, valor)
                    });
                }
                ficha.QuantidadeFinal = quantidade;
                ficha.ValorFinal = valor;
                // Cards with only prior movements that net to zero are left out.
                if (ficha.Movimentos.Count > 0 || quantidade != 0 || valor != 0)
                    relatorio.Fichas.Add(ficha);
            }
            // Ties on names fall back to ids, so cards for locations or items that share a name
            // stay apart.
            relatorio.Fichas = relatorio.Fichas.OrderBy(f => f.NomeDoLocalDeArmazenagem).ThenBy(f => f.IdLocalDeArmazenagem)
                .ThenBy(f => f.NomeDoItemDeEstoque).ThenBy(f => f.IdItemDeEstoque).ThenBy(f => f.NumeroDoLote).ToList();
            return relatorio;
        }
    }
}
