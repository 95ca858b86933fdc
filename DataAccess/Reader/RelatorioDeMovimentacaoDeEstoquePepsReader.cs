/*
 * Builds the FIFO stock movement report. The movements loaded for the filter are grouped per card
 * (location, item and lot), and for each card they are replayed from the first one. Entries push
 * cost layers, exits consume the oldest layers through Consome, and the layers at the start of the
 * period are set aside with Copia. Only movements in the period become report lines, but earlier
 * ones still shape the layers. Cards are kept when they move or end with a balance, then sorted by
 * location, item and lot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using Camada = DataTransfer.DTO.RelatorioDeMovimentacaoDeEstoquePepsDTO.CamadaDTO;

namespace DataAccess.Reader
{
    /// <summary>
    /// Relatório de movimentação de estoque pelo PEPS: cada ficha é refeita desde o primeiro
    /// movimento; cada entrada é uma camada com o seu custo unitário e cada saída consome as camadas
    /// mais antigas, valendo o custo delas.
    /// </summary>
    public class RelatorioDeMovimentacaoDeEstoquePepsReader
    {
        public RelatorioDeMovimentacaoDeEstoquePepsDTO Consulta(FiltroDoRelatorioDeMovimentacaoDeEstoquePepsDTO filtro)
        {
            if (filtro == null)
                throw new InvalidOperationException("Informe o filtro do relatório!");
            var dados = new MovimentosDoRelatorioDeEstoque(filtro.DataInicial, filtro.DataFinal, filtro.IdsLocaisDeArmazenagem, filtro.IdsItensDeEstoque);
            var relatorio = new RelatorioDeMovimentacaoDeEstoquePepsDTO { DataInicial = filtro.DataInicial.Date, DataFinal = filtro.DataFinal.Date };
            // GroupBy keeps the source order inside each group, so the layers are built in the
            // order dados.Movimentos yields the movements; the start-of-period snapshot is right
            // only if earlier movements come first.
            foreach (var movimentos in dados.Movimentos.GroupBy(m => m.Chave))
            {
                var ficha = new RelatorioDeMovimentacaoDeEstoquePepsDTO.FichaDTO
                {
                    IdLocalDeArmazenagem = movimentos.Key.IdLocalDeArmazenagem,
                    NomeDoLocalDeArmazenagem = dados.NomeDoLocal(movimentos.Key.IdLocalDeArmazenagem),
                    IdItemDeEstoque = movimentos.Key.IdItemDeEstoque,
                    NomeDoItemDeEstoque = dados.NomeDoItem(movimentos.Key.IdItemDeEstoque),
                    IdLote = movimentos.Key.IdLote,
                    NumeroDoLote = dados.NumeroDoLote(movimentos.Key.IdLote)
                };
                var camadas = new List<Camada>();
                var isInicioRegistrado = false;
                foreach (var movimento in movimentos)
                {
                    var isDoPeriodo = !dados.IsAnterior(movimento);
                    // The layers are copied the first time a movement of the period appears,
                    // before that movement changes them, so CamadasIniciais holds the balance
                    // carried in. A copy is needed because Consome mutates the live layers.
                    if (isDoPeriodo && !isInicioRegistrado)
                    {
                        ficha.CamadasIniciais = Copia(camadas);
                        isInicioRegistrado = true;
                    }
                    var linha = new RelatorioDeMovimentacaoDeEstoquePepsDTO.MovimentoDTO
                    {
                        Id = movimento.Id,
                        Data = movimento.Data,
                        Origem = movimento.Origem,
                        IdOrigem = movimento.IdOrigem,
                        Historico = movimento.Historico,
                        IsEntrada = movimento.IsEntrada,
                        Quantidade = movimento.Quantidade
                    };
                    if (movimento.IsEntrada)
                    {
                        // Each entry becomes a new layer at the back. The unit cost is rounded to
                        // 6 places and is 0 for a zero quantity, but the layer keeps the exact
                        // entry value so the balance value stays exact.
                        camadas.Add(new Camada
                        {
                            IdMovimentoDeEntrada = movimento.Id,
                            Data = movimento.Data,
                            Quantidade = movimento.Quantidade,
                            CustoUnitario = movimento.Quantidade == 0 ? 0 : Math.Round(movimento.Valor / movimento.Quantidade, 6),
                            Valor = movimento.Valor
                        });
                        linha.Valor = movimento.Valor;
                    }
                    else
                    {
                        // An exit is valued at the sum of what it took from the layers, e.g. 15
                        // units over layers of 10 costing 50 and 20 costing 120 come to 50 + 30 =
                        // 80.
                        linha.Camadas = Consome(camadas, movimento.Quantidade);
                        linha.Valor = linha.Camadas.Sum(c => c.Valor);
                    }
                    // The running balance is always read back from the layers, so exits beyond the
                    // stock on hand don't make it negative.
                    linha.SaldoQuantidade = camadas.Sum(c => c.Quantidade);
                    linha.SaldoValor = camadas.Sum(c => c.Valor);
                    // Earlier movements update the layers but add no line.
                    if (isDoPeriodo)
                        ficha.Movimentos.Add(linha);
                }
                // With no movement in the period, the initial layers equal the final ones.
                if (!isInicioRegistrado)
                    ficha.CamadasIniciais = Copia(camadas);
                ficha.QuantidadeInicial = ficha.CamadasIniciais.Sum(c => c.Quantidade);
                ficha.ValorInicial = ficha.CamadasIniciais.Sum(c => c.Valor);
                ficha.CamadasFinais = camadas;
                ficha.QuantidadeFinal = camadas.Sum(c => c.Quantidade);
                ficha.ValorFinal = camadas.Sum(c => c.Valor);
                // A card whose movements all precede the period and leave nothing is dropped.
                if (ficha.Movimentos.Count > 0 || ficha.QuantidadeFinal != 0 || ficha.ValorFinal != 0)
                    relatorio.Fichas.Add(ficha);
            }
            relatorio.Fichas = relatorio.Fichas.OrderBy(f => f.NomeDoLocalDeArmazenagem).ThenBy(f => f.IdLocalDeArmazenagem)
                .ThenBy(f => f.NomeDoItemDeEstoque).ThenBy(f => f.IdItemDeEstoque).ThenBy(f => f.NumeroDoLote).ToList();
            return relatorio;
        }

        /// <summary>
        /// Tira a quantidade das camadas mais antigas; a camada esgotada sai com o valor que lhe
        /// restava. O que faltar nas camadas (saldo negativo) sai pelo último custo unitário.
        /// </summary>
        private static List<Camada> Consome(List<Camada> camadas, decimal quantidade)
        {
            var consumidas = new List<Camada>();
            // The last layer's cost is taken before consumption, because the loop may empty the
            // list.
            var ultimoCusto = camadas.Count == 0 ? 0 : camadas.Last().CustoUnitario;
            while (quantidade > 0 && camadas.Count > 0)
            {
                var camada = camadas[0];
                var parte = Math.Min(quantidade, camada.Quantidade);
                // Taking a whole layer moves its remaining value as it stands, so rounding
                // leftovers leave with it; a partial take is prorated and rounded to 2 places.
                // With a layer of 20 units worth 120, taking 5 gives 30 and leaves 15 units worth
                // 90.
                var valor = parte == camada.Quantidade ? camada.Valor : Math.Round(parte * camada.Valor / camada.Quantidade, 2);
                consumidas.Add(new Camada { IdMovimentoDeEntrada = camada.IdMovimentoDeEntrada, Data = camada.Data, Quantidade = parte, CustoUnitario = camada.CustoUnitario, Valor = valor });
                camada.Quantidade -= parte;
                camada.Valor -= valor;
                // Only emptied layers are removed, so the loop always works on the oldest layer
                // that still holds stock.
                if (camada.Quantidade == 0)
                    camadas.RemoveAt(0);
                quantidade -= parte;
            }
            // A shortfall is returned as a layer with no entry id or date, valued at the last cost
            // (0 if there were no layers), and it is not added to the live layers. A zero or
            // negative quantity consumes nothing and returns an empty list.
            if (quantidade > 0)
                consumidas.Add(new Camada { Quantidade = quantidade, CustoUnitario = ultimoCusto, Valor = Math.Round(quantidade * ultimoCusto, 2) });
            return consumidas;
        }

        /// <summary>
        /// Builds new layer objects so that later consumption can't alter the snapshot.
        /// </summary>
        private static List<Camada> Copia(List<Camada> camadas)
        {
            return camadas.Select(c => new Camada { IdMovimentoDeEntrada = c.IdMovimentoDeEntrada, Data = c.Data, Quantidade = c.Quantidade, CustoUnitario = c.CustoUnitario, Valor = c.Valor }).ToList();
        }
    }
}
