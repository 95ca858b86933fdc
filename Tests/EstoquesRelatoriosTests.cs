/*
 * Tests the stock reports, the moving-average cost query and the material requisition flow by
 * posting DTOs to the running program's routes through ServidorDeTeste. Each test then reads the
 * stored data back through banco.Le. Helpers create locations, items and stock movements, each in
 * its own transaction. Estoques builds a shared scenario with two locations and two items, and the
 * report tests trace its numbers. The requisition tests save a requisition first, then post
 * withdrawals and returns against it and inspect the resulting movements and ledger entries. The
 * rule tests call a reader directly or depend on a system parameter or a service order state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataAccess.Reader;
using DataTransfer.DTO;
using Domain.Administracao;
using Domain.ContabilidadeGerencial;
using Domain.Estoques;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Relatórios de estoque, custo médio e requisições de materiais, chamados pelo programa iniciado
    /// (HTTP em loopback), e as regras em que se apoiam: PEPS, horímetro e ordem encerrada.
    /// </summary>
    public class EstoquesRelatoriosTests : IDisposable
    {
        private const string Servico = "EstoquesAPIService";
        /// <summary>
        /// Items are created on the stock account and requisitions charge the consumption account.
        /// A withdrawal therefore debits 410 and credits 110, and a return does the reverse.
        /// </summary>
        private const int ContaDeEstoque = 110, ContaDeConsumo = 410;
        private static readonly DateTime Dia = new DateTime(2026, 2, 1);

        private readonly BancoDeTeste banco = new BancoDeTeste();

        public void Dispose()
        {
            banco.Dispose();
        }

        /// <summary>
        /// Every route path ends with the session id of the test database.
        /// </summary>
        private string Sessao
        {
            get { return banco.Sessao.SessionId; }
        }

        #region Cadastros e movimentos do teste

        private int Item(string nome)
        {
            return banco.Le(r =>
            {
                var item = new ItemDeEstoqueBO { Nome = nome, IdTipo = 1, IdContaContabil = ContaDeEstoque };
                r.ItensDeEstoque.Salva(item);
                r.SubmitChanges();
                return item.Id;
            });
        }

        private int Local(string nome)
        {
            return banco.Le(r =>
            {
                var locais = WorkingUnit.GetDb().Banco.Tabela<LocalDeArmazenagemBO>();
                // Ids follow the table's row count. In a fresh database the first location gets 1
                // and the second gets 2, and the per-location reports come back in that order.
                var local = new LocalDeArmazenagemBO { Id = locais.Count + 1, Nome = nome };
                locais.Add(local);
                r.SubmitChanges();
                return local.Id;
            });
        }

        /// <summary>Entrada (quantidade e valor) ou saída (quantidade, valor 0) gravada pela ficha.</summary>
        private MovimentoDeEstoqueBO Movimento(int idLocal, int idItem, DateTime data, decimal quantidade, decimal valor, bool isEntrada = true)
        {
            return banco.Le(r =>
            {
                var ficha = r.FichasDeEstoque.ConsultaFicha(new FichaDeEstoqueBO.Chave { IdLocalDeArmazenagem = idLocal, IdItemDeEstoque = idItem }, data);
                var movimento = isEntrada ? ficha.Entrada("Ajuste", 0, data, quantidade, valor) : ficha.Saida("Ajuste", 0, data, quantidade);
                // Recalcula reprices any later movements when the new one is dated before them.
                // Each call commits on its own, so the next call sees the result.
                ficha.Recalcula();
                r.FichasDeEstoque.SalvaFicha(ficha);
                r.SubmitChanges();
                return movimento;
            });
        }

        private MovimentoDeEstoqueBO Saida(int idLocal, int idItem, DateTime data, decimal quantidade)
        {
            return Movimento(idLocal, idItem, data, quantidade, 0, false);
        }

        private static FiltroDoRelatorioDeEstoqueDTO FiltroDoMes()
        {
            return new FiltroDoRelatorioDeEstoqueDTO { DataInicial = Dia, DataFinal = Dia.AddMonths(1).AddDays(-1) };
        }

        /// <summary>
        /// Dois locais, dois itens: adubo em A (entrada antes do período, entrada e saída nele), adubo
        /// em B (entrada no período) e semente em A (entrada antes, saída depois do período).
        /// </summary>
        private (int a, int b, int adubo, int semente, decimal saidaDoAdubo) Estoques()
        {
            int a = Local("ARMAZÉM A"), b = Local("ARMAZÉM B"), adubo = Item("ADUBO"), semente = Item("SEMENTE");
            Movimento(a, adubo, Dia.AddDays(-20), 10, 1000);
            Movimento(a, adubo, Dia.AddDays(2), 10, 1200);
            // At this exit, location A holds 20 units of ADUBO worth 2200, so 5 units leave at
            // 550.
            var saida = Saida(a, adubo, Dia.AddDays(9), 5);
            Movimento(b, adubo, Dia.AddDays(4), 4, 400);
            Movimento(a, semente, Dia.AddDays(-10), 8, 80);
            // This exit is dated after the month, so it must stay out of every report period used
            // here.
            Saida(a, semente, Dia.AddMonths(1).AddDays(3), 2);
            return (a, b, adubo, semente, saida.Valor);
        }

        #endregion

        #region Relatórios de posição

        [Fact]
        public void RelatorioGeralSomaOsLocaisPorItemNoPeriodo()
        {
            var (_, _, adubo, semente, saida) = Estoques();
            // 5 × 2200 / 20 = 550.
            Assert.Equal(5 * (1000m + 1200m) / 20, saida);

            var relatorio = ServidorDeTeste.Posta(Servico, "ConsultaRelatorioDeEstoque/" + Sessao, FiltroDoMes()).Dados<RelatorioDeEstoqueDTO>();

            // Items come back in creation order, ADUBO before SEMENTE, and each is summed over
            // both locations.
            Assert.Equal(new[] { adubo, semente }, relatorio.Itens.Select(i => i.IdItemDeEstoque));
            var linha = relatorio.Itens[0];
            Assert.Equal("ADUBO", linha.NomeDoItemDeEstoque);
            // Only the entry of 10 for 1000 at location A falls before the period.
            Assert.Equal((10m, 1000m), (linha.QuantidadeInicial, linha.ValorInicial));
            Assert.Equal((10m + 4m, 1200m + 400m), (linha.QuantidadeDeEntradas, linha.ValorDeEntradas));
            Assert.Equal((5m, saida), (linha.QuantidadeDeSaidas, linha.ValorDeSaidas));
            // Quantity is 10 + 14 − 5 = 19 and value is 1000 + 1600 − 550 = 2050.
            Assert.Equal((10m + 14m - 5m, 1000m + 1600m - saida), (linha.QuantidadeFinal, linha.ValorFinal));
            Assert.Equal(Math.Round(linha.ValorFinal / linha.QuantidadeFinal, 6), linha.CustoMedio);
            // a saída da semente é posterior ao período
            Assert.Equal((8m, 80m, 0m), (relatorio.Itens[1].QuantidadeFinal, relatorio.Itens[1].ValorFinal, relatorio.Itens[1].QuantidadeDeSaidas));
            // The report total adds the 80 of SEMENTE to the 2050 of ADUBO.
            Assert.Equal(1000m + 1600m - saida + 80m, relatorio.ValorFinal);
        }

        [Fact]
        public void RelatorioPorLocalSeparaOsLocaisDoFiltro()
        {
            var (a, b, adubo, _, saida) = Estoques();
            var filtro = FiltroDoMes();
            filtro.IdsItensDeEstoque = new List<int> { adubo };

            // The item filter keeps only ADUBO, and the report still splits it by location.
            var relatorio = ServidorDeTeste.Posta(Servico, "ConsultaRelatorioDeEstoquePorLocal/" + Sessao, filtro).Dados<RelatorioDeEstoquePorLocalDTO>();

            Assert.Equal(new[] { a, b }, relatorio.Locais.Select(l => l.IdLocalDeArmazenagem));
            Assert.Equal("ARMAZÉM A", relatorio.Locais[0].NomeDoLocalDeArmazenagem);
            var noA = relatorio.Locais[0].Itens.Single();
            Assert.Equal((10m + 10m - 5m, 1000m + 1200m - saida), (noA.QuantidadeFinal, noA.ValorFinal));
            var noB = relatorio.Locais[1].Itens.Single();
            // Location B had nothing before the period, and its single entry of 4 for 400 gives an
            // average of 100.
            Assert.Equal((0m, 4m, 400m, 100m), (noB.QuantidadeInicial, noB.QuantidadeFinal, noB.ValorFinal, noB.CustoMedio));
        }

        [Fact]
        public void RelatorioPorItemELocalTotalizaOItemEDetalhaOsLocais()
        {
            var (a, b, adubo, _, saida) = Estoques();
            // The period runs 27 days past Dia, which still covers the exit made nine days in, so
            // the totals match the general report.
            var filtro = new FiltroDoRelatorioDeEstoquePorItemELocalDTO { DataInicial = Dia, DataFinal = Dia.AddDays(27), IdsItensDeEstoque = new List<int> { adubo } };

            var relatorio = ServidorDeTeste.Posta(Servico, "ConsultaRelatorioDeEstoquePorItemELocal/" + Sessao, filtro).Dados<RelatorioDeEstoquePorItemELocalDTO>();

            var item = relatorio.Itens.Single();
            Assert.Equal(new[] { a, b }, item.Locais.Select(l => l.IdLocalDeArmazenagem.Value));
            // The item's total must equal the sum of its locations.
            Assert.Equal(item.Locais.Sum(l => l.ValorFinal), item.Total.ValorFinal);
            Assert.Equal((19m, 1000m + 1600m - saida), (item.Total.QuantidadeFinal, item.Total.ValorFinal));
            Assert.Equal("ARMAZÉM B", item.Locais[1].NomeDoLocalDeArmazenagem);
        }

        #endregion

        #region Relatórios de movimentação e custo médio

        [Fact]
        public void MovimentacaoTrazOsMovimentosDoPeriodoComOSaldoCorrente()
        {
            var (a, _, adubo, _, saida) = Estoques();
            // The two filters narrow the report to a single card: ADUBO at location A.
            var filtro = new FiltroDoRelatorioDeMovimentacaoDeEstoqueDTO { DataInicial = Dia, DataFinal = Dia.AddDays(27), IdsLocaisDeArmazenagem = new List<int> { a }, IdsItensDeEstoque = new List<int> { adubo } };

            var relatorio = ServidorDeTeste.Posta(Servico, "RelatorioDeMovimentacaoDeEstoque/" + Sessao, filtro).Dados<RelatorioDeMovimentacaoDeEstoqueDTO>();

            var ficha = relatorio.Fichas.Single();
            Assert.Equal((10m, 1000m), (ficha.QuantidadeInicial, ficha.ValorInicial));
            Assert.Equal(new[] { true, false }, ficha.Movimentos.Select(m => m.IsEntrada));
            // The entry of 10 for 1200 raises the running balance from 10 units worth 1000 to 20
            // units worth 2200, an average of 110.
            Assert.Equal((20m, 2200m, 110m), (ficha.Movimentos[0].SaldoQuantidade, ficha.Movimentos[0].SaldoValor, ficha.Movimentos[0].CustoMedio));
            // The exit of 550 leaves 15 units worth 1650.
            Assert.Equal((saida, 15m, 2200m - saida), (ficha.Movimentos[1].Valor, ficha.Movimentos[1].SaldoQuantidade, ficha.Movimentos[1].SaldoValor));
            Assert.Equal((15m, 2200m - saida), (ficha.QuantidadeFinal, ficha.ValorFinal));
        }

        [Fact]
        public void MovimentacaoPepsValorizaASaidaPelasEntradasMaisAntigas()
        {
            int a = Local("ARMAZÉM A"), adubo = Item("ADUBO");
            Movimento(a, adubo, Dia, 10, 100);
            Movimento(a, adubo, Dia.AddDays(1), 10, 130);
            // First in, first out: the exit of 15 takes the whole first layer of 10 at 10 each and
            // 5 units of the second layer at 13 each.
            Saida(a, adubo, Dia.AddDays(2), 15);
            var filtro = new FiltroDoRelatorioDeMovimentacaoDeEstoquePepsDTO { DataInicial = Dia, DataFinal = Dia.AddDays(27) };

            var relatorio = ServidorDeTeste.Posta(Servico, "RelatorioDeMovimentacaoDeEstoquePeps/" + Sessao, filtro).Dados<RelatorioDeMovimentacaoDeEstoquePepsDTO>();

            var ficha = relatorio.Fichas.Single();
            // The exit is the card's third movement, after the two entries; it costs 100 + 65 =
            // 165 and leaves 5 units worth 65.
            Assert.Equal(100m + 5 * 13m, ficha.Movimentos[2].Valor);
            Assert.Equal((5m, 5 * 13m), (ficha.QuantidadeFinal, ficha.ValorFinal));
        }

        [Fact]
        public void CustoMedioEOUltimoDiferenteDeZeroDaFicha()
        {
            int a = Local("ARMAZÉM A"), adubo = Item("ADUBO");
            // Dates are relative to today, so every movement falls before the moment the query
            // runs.
            Movimento(a, adubo, DateTime.Today.AddDays(-10), 10, 1000);
            Movimento(a, adubo, DateTime.Today.AddDays(-5), 10, 1400);
            // This exit takes the whole balance of 20 and leaves zero units. The expected 2400 /
            // 20 = 120 can therefore only come from the last nonzero average.
            Saida(a, adubo, DateTime.Today.AddDays(-2), 20);

            var custo = ServidorDeTeste.Le(Servico, "CustosMediosDosEstoques/CustoMedio/" + Sessao + "/" + a + "/" + adubo).Dados<CustoMedioDeEstoqueDTO>();

            Assert.Equal((2400m / 20, a, adubo), (custo.CustoMedio, custo.IdLocalDeArmazenagem, custo.IdItemDeEstoque));
            Assert.Null(custo.NumeroDoLote);
        }

        #endregion

        #region Requisições de materiais

        /// <summary>
        /// Builds a requisition dated Dia that charges the consumption account, with one item and
        /// the given service orders.
        /// </summary>
        private RequisicaoDeMaterialDTO Requisicao(int idItem, decimal quantidade, params int[] idsOrdens)
        {
            return new RequisicaoDeMaterialDTO
            {
                DataDeEmissao = Dia,
                Requisitante = "JOÃO DA OFICINA",
                IdContaContabil = ContaDeConsumo,
                Itens = new List<RequisicaoDeMaterialDTO.ItemDTO> { new RequisicaoDeMaterialDTO.ItemDTO { IdItemDeEstoque = idItem, Quantidade = quantidade } },
                IdsOrdensDeServico = idsOrdens.ToList()
            };
        }

        private ApiResponseDTO Salva(RequisicaoDeMaterialDTO dto)
        {
            return ServidorDeTeste.Posta(Servico, "RequisicoesDeMateriais/Salva/" + Sessao, dto);
        }

        private static RetiradaDeMaterialDTO Retirada(int idRequisicao, int idLocal, int idItem, DateTime data, decimal quantidade)
        {
            return new RetiradaDeMaterialDTO { IdRequisicaoDeMaterial = idRequisicao, Data = data, IdLocalDeArmazenagem = idLocal, Itens = new List<ItemDeMaterialDTO> { new ItemDeMaterialDTO { IdItemDeEstoque = idItem, Quantidade = quantidade } } };
        }

        private List<MovimentoDeEstoqueBO> MovimentosDaRequisicao(int id)
        {
            // Movements are ordered by Id, so they appear in creation order, which the callers'
            // Last and Single lookups rely on.
            return banco.Le(r => r.MovimentosDeEstoque.ListaMovimentos(RequisicaoDeMaterialBO.Origem, id).OrderBy(m => m.Id).ToList());
        }

        [Fact]
        public void RequisicaoSalvaComoInclusaoEAlteracaoAssociaOGtinEApareceNaLista()
        {
            var adubo = Item("ADUBO");
            var dto = Requisicao(adubo, 3);
            dto.Itens[0].Gtin = "7891234567895";
            // With IsAssociarGtin set, the GTIN is expected to be written onto the stock item
            // itself.
            dto.Itens[0].IsAssociarGtin = true;

            var id = Salva(dto).Dados<IdentificadorDTO>().Id;
            dto.Id = id;
            dto.Itens[0].Quantidade = 4;
            // Saving again with Id set updates the same requisition instead of creating a new one.
            Assert.Equal(id, Salva(dto).Dados<IdentificadorDTO>().Id);

            // The transaction log must hold one INCLUSÃO and then one ALTERAÇÃO, each carrying the
            // requisition id.
            var operacoes = banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<TransacaoRealizadaBO>().Where(t => t.Modulo == "REQUISIÇÕES DE MATERIAIS").Select(t => t.Operacao + " " + t.Ids).ToList());
            Assert.Equal(new[] { "INCLUSÃO " + id, "ALTERAÇÃO " + id }, operacoes);
            Assert.Equal("7891234567895", banco.Le(r => r.ItensDeEstoque.ConsultaSemUsarCache(adubo).GTIN));

            // The lowercase fragment must match the uppercase requisitante, so this filter matches
            // part of the name regardless of case.
            var filtro = new FiltroDeRequisicoesDeMateriaisDTO { DataInicial = Dia, DataFinal = Dia, Requisitante = "oficina" };
            var lista = ServidorDeTeste.Posta(Servico, "RequisicoesDeMateriais/Lista/" + Sessao, filtro).Dados<List<RequisicaoDeMaterialDTO>>();
            Assert.Equal((id, 4m), (lista.Single().Id, lista.Single().Itens.Single().Quantidade));
            filtro.DataInicial = Dia.AddDays(1);
            // Moving the start past the emission day leaves the only requisition out.
            Assert.Empty(ServidorDeTeste.Posta(Servico, "RequisicoesDeMateriais/Lista/" + Sessao, filtro).Dados<List<RequisicaoDeMaterialDTO>>());
        }

        [Fact]
        public void RetiradaBaixaPeloCustoMedioEContabilizaNoConsumo()
        {
            int a = Local("ARMAZÉM A"), adubo = Item("ADUBO");
            Movimento(a, adubo, Dia, 10, 1000);
            Movimento(a, adubo, Dia.AddDays(1), 10, 1200);
            // Stock is 20 units worth 2200, an average of 110, and the requisition asks for 12.
            var id = Salva(Requisicao(adubo, 12)).Dados<IdentificadorDTO>().Id;

            var resposta = ServidorDeTeste.Posta(Servico, "RequisicoesDeMateriais/SalvaRetirada/" + Sessao, Retirada(id, a, adubo, Dia.AddDays(2), 8));
            Assert.True(resposta.IsSucesso, resposta.Mensagem);

            var saida = MovimentosDaRequisicao(id).Single();
            // The withdrawal of 8 leaves at 8 × 110 = 880.
            Assert.Equal((false, 8m, 8 * 2200m / 20), (saida.IsEntrada, saida.Quantidade, saida.Valor));
            var lancamento = banco.Le(r => r.LancamentosContabeis.Consulta("MovimentoDeEstoque", saida.Id));
            // The withdrawal debits consumption and credits stock, each for the exit value.
            Assert.Equal(new[] { (ContaDeConsumo, saida.Valor, 0m), (ContaDeEstoque, 0m, saida.Valor) }, lancamento.Partidas.Select(p => (p.IdContaContabil, p.ValorDebito, p.ValorCredito)));

            // falta retirar 4 da requisição
            resposta = ServidorDeTeste.Posta(Servico, "RequisicoesDeMateriais/SalvaRetirada/" + Sessao, Retirada(id, a, adubo, Dia.AddDays(2), 5));
            // Only 12 − 8 = 4 units remain on the requisition, so 5 is refused and no movement is
            // added.
            Assert.False(resposta.IsSucesso);
            Assert.Single(MovimentosDaRequisicao(id));
        }

        [Fact]
        public void DevolucaoEntraPeloCustoDasRetiradasEEstornaOConsumo()
        {
            int a = Local("ARMAZÉM A"), adubo = Item("ADUBO");
            Movimento(a, adubo, Dia, 10, 1000);
            var id = Salva(Requisicao(adubo, 10)).Dados<IdentificadorDTO>().Id;
            // The first withdrawal of 4 leaves at 100 each, for 400.
            Assert.True(ServidorDeTeste.Posta(Servico, "RequisicoesDeMateriais/SalvaRetirada/" + Sessao, Retirada(id, a, adubo, Dia.AddDays(1), 4)).IsSucesso);
            Movimento(a, adubo, Dia.AddDays(2), 6, 1200);
            // After the entry of 6 for 1200, stock is 12 units worth 1800, an average of 150, so
            // this withdrawal costs 600.
            Assert.True(ServidorDeTeste.Posta(Servico, "RequisicoesDeMateriais/SalvaRetirada/" + Sessao, Retirada(id, a, adubo, Dia.AddDays(3), 4)).IsSucesso);
            var retiradas = MovimentosDaRequisicao(id);
            // (400 + 600) / 8 units withdrawn = 125 per unit.
            var custoDasRetiradas = retiradas.Sum(m => m.Valor) / 8;

            var devolucao = new DevolucaoDeMaterialDTO { IdRequisicaoDeMaterial = id, Data = Dia.AddDays(4), IdLocalDeArmazenagem = a, Itens = new List<ItemDeMaterialDTO> { new ItemDeMaterialDTO { IdItemDeEstoque = adubo, Quantidade = 3 } } };
            var resposta = ServidorDeTeste.Posta(Servico, "RequisicoesDeMateriais/SalvaDevolucao/" + Sessao, devolucao);
            Assert.True(resposta.IsSucesso, resposta.Mensagem);

            var entrada = MovimentosDaRequisicao(id).Last();
            // The return enters at 3 × 125 = 375, rounded to cents.
            Assert.Equal((true, 3m, Math.Round(3 * custoDasRetiradas, 2)), (entrada.IsEntrada, entrada.Quantidade, entrada.Valor));
            var lancamento = banco.Le(r => r.LancamentosContabeis.Consulta("MovimentoDeEstoque", entrada.Id));
            // The return reverses the withdrawal: it debits stock and credits consumption.
            Assert.Equal(new[] { (ContaDeEstoque, entrada.Valor, 0m), (ContaDeConsumo, 0m, entrada.Valor) }, lancamento.Partidas.Select(p => (p.IdContaContabil, p.ValorDebito, p.ValorCredito)));

            // não se devolve mais do que foi retirado (8 - 3)
            devolucao.Itens[0].Quantidade = 6;
            // The reused DTO now asks for 6, but only 5 can still be returned.
            Assert.False(ServidorDeTeste.Posta(Servico, "RequisicoesDeMateriais/SalvaDevolucao/" + Sessao, devolucao).IsSucesso);
        }

        [Fact]
        public void DevolucaoAnteriorAUmaRetiradaRevalorizaEssaRetirada()
        {
            int a = Local("ARMAZÉM A"), adubo = Item("ADUBO");
            Movimento(a, adubo, Dia, 10, 1000);
            var id = Salva(Requisicao(adubo, 10)).Dados<IdentificadorDTO>().Id;
            // This withdrawal leaves at 100 each and leaves 6 units worth 600.
            Assert.True(ServidorDeTeste.Posta(Servico, "RequisicoesDeMateriais/SalvaRetirada/" + Sessao, Retirada(id, a, adubo, Dia.AddDays(1), 4)).IsSucesso);
            Movimento(a, adubo, Dia.AddDays(2), 6, 1800);
            // Before the return, stock is 12 units worth 600 + 1800 = 2400, an average of 200, so
            // this withdrawal first costs 800.
            Assert.True(ServidorDeTeste.Posta(Servico, "RequisicoesDeMateriais/SalvaRetirada/" + Sessao, Retirada(id, a, adubo, Dia.AddDays(4), 4)).IsSucesso);

            // devolução de 2, anterior à segunda retirada, pelo custo da primeira (400 / 4)
            var devolucao = new DevolucaoDeMaterialDTO { IdRequisicaoDeMaterial = id, Data = Dia.AddDays(3), IdLocalDeArmazenagem = a, Itens = new List<ItemDeMaterialDTO> { new ItemDeMaterialDTO { IdItemDeEstoque = adubo, Quantidade = 2 } } };
            var resposta = ServidorDeTeste.Posta(Servico, "RequisicoesDeMateriais/SalvaDevolucao/" + Sessao, devolucao);
            Assert.True(resposta.IsSucesso, resposta.Mensagem);

            // a segunda retirada sai pelo novo custo médio: (2400 + 200) / 14
            var segundaRetirada = MovimentosDaRequisicao(id).Single(m => !m.IsEntrada && m.Data == Dia.AddDays(4));
            // 4 × 2600 / 14 ≈ 742.857, stored as 742.86.
            Assert.Equal(Math.Round(4 * 2600m / 14, 2), segundaRetirada.Valor);
        }

        #endregion

        #region Regras

        [Fact]
        public void PepsConsomeAsCamadasMaisAntigasPrimeiro()
        {
            int a = Local("ARMAZÉM A"), adubo = Item("ADUBO");
            // gravada primeiro, a entrada mais nova não sai antes da mais antiga
            var nova = Movimento(a, adubo, Dia.AddDays(1), 10, 130);
            var antiga = Movimento(a, adubo, Dia, 10, 100);
            Saida(a, adubo, Dia.AddDays(2), 15);
            Saida(a, adubo, Dia.AddDays(3), 3);

            // The reader is called inside banco.Le without HTTP. The period starts after both
            // entries, so they appear as initial layers.
            var relatorio = banco.Le(r => new RelatorioDeMovimentacaoDeEstoquePepsReader().Consulta(
                new FiltroDoRelatorioDeMovimentacaoDeEstoquePepsDTO { DataInicial = Dia.AddDays(2), DataFinal = Dia.AddDays(3) }));

            var ficha = relatorio.Fichas.Single();
            // Layers follow entry date, not the order in which the entries were recorded.
            Assert.Equal(new[] { antiga.Id, nova.Id }, ficha.CamadasIniciais.Select(c => c.IdMovimentoDeEntrada));
            Assert.Equal((20m, 230m), (ficha.QuantidadeInicial, ficha.ValorInicial));
            var primeira = ficha.Movimentos[0];
            // 10 units at 10 each (100) plus 5 units at 13 each (65) make 165.
            Assert.Equal(new[] { (antiga.Id, 10m, 100m), (nova.Id, 5m, 65m) }, primeira.Camadas.Select(c => (c.IdMovimentoDeEntrada, c.Quantidade, c.Valor)));
            Assert.Equal(165m, primeira.Valor);
            // The second exit takes 3 of the remaining 5 units at 13 each, for 39.
            Assert.Equal(new[] { (nova.Id, 3m, 39m) }, ficha.Movimentos[1].Camadas.Select(c => (c.IdMovimentoDeEntrada, c.Quantidade, c.Valor)));
            // The remaining 2 units at 13 each are worth 26.
            Assert.Equal((nova.Id, 2m, 26m), (ficha.CamadasFinais.Single().IdMovimentoDeEntrada, ficha.QuantidadeFinal, ficha.ValorFinal));
        }

        [Fact]
        public void HorimetroForaDaOrdemDasLeiturasERecusadoComOParametroLigado()
        {
            var adubo = Item("ADUBO");
            // Each requisition carries one maintenance of fixed asset 7 with the given reading,
            // and is emitted the given number of days after Dia.
            RequisicaoDeMaterialDTO Manutencao(int dias, decimal leitura)
            {
                var dto = Requisicao(adubo, 1);
                dto.DataDeEmissao = Dia.AddDays(dias);
                dto.ManutencoesDeAtivoFixo.Add(new RequisicaoDeMaterialDTO.ManutencaoDTO { IdItemDeImobilizado = 7, LeituraHorimetro = leitura });
                return dto;
            }
            Assert.True(Salva(Manutencao(10, 100)).IsSucesso);
            // sem o parâmetro, nada é conferido
            Assert.True(Salva(Manutencao(20, 300)).IsSucesso);
            banco.Le(r =>
            {
                // The value "S" turns the check on, so later saves compare each reading with those
                // on other dates.
                WorkingUnit.GetDb().Banco.Tabela<ParametroDeSistemaBO>().Add(new ParametroDeSistemaBO { Id = 1, Nome = "HORIMETRO_OBRIGATORIO_MANUTENCOES", Valor = "S" });
                r.SubmitChanges();
                return 0;
            });

            // The reading of 100 is dated 10 days after Dia, before this one at 12 days, so 90 is
            // refused as smaller.
            Assert.Contains("menor", Salva(Manutencao(12, 90)).Mensagem);
            // The reading of 300 is dated 20 days after Dia, after this one at 15 days, so 350 is
            // refused as larger.
            Assert.Contains("maior", Salva(Manutencao(15, 350)).Mensagem);
            Assert.True(Salva(Manutencao(15, 150)).IsSucesso);
            // Only the two saves made before the parameter and this last one are stored.
            Assert.Equal(3, banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<RequisicaoDeMaterialBO>().Count));
        }

        [Fact]
        public void RetiradaDeRequisicaoDeOrdemEncerradaERecusada()
        {
            int a = Local("ARMAZÉM A"), adubo = Item("ADUBO");
            Movimento(a, adubo, Dia, 10, 1000);
            var ordem = banco.Le(r =>
            {
                var nova = new OrdemDeServicoBO { Situacao = "Aberta" };
                r.OrdensDeServicos.SalvaOrdem(nova);
                r.SubmitChanges();
                return nova.Id;
            });
            var id = Salva(Requisicao(adubo, 5, ordem)).Dados<IdentificadorDTO>().Id;
            banco.Le(r =>
            {
                // The order is closed after the requisition was saved against it while still open.
                r.OrdensDeServicos.ConsultaOrdem(ordem).Situacao = "Encerrada";
                r.SubmitChanges();
                return 0;
            });

            var resposta = ServidorDeTeste.Posta(Servico, "RequisicoesDeMateriais/SalvaRetirada/" + Sessao, Retirada(id, a, adubo, Dia.AddDays(1), 2));

            Assert.False(resposta.IsSucesso);
            Assert.Contains("encerradas", resposta.Mensagem);
            // The refused withdrawal leaves no stock movement.
            Assert.Empty(MovimentosDaRequisicao(id));
        }

        #endregion
    }
}
