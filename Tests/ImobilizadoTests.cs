/*
 * Calls the fixed-asset API service as a plain object. Each request body is an object serialized
 * to a JSON stream, and each reply is an ApiResponseDTO whose success flag, message and JSON
 * payload the helpers check. Rows the service depends on are written straight into the tables with
 * Grava, and results are read back with Le and Auditoria on the same test database. xUnit builds
 * one instance per test, so each test gets its own BancoDeTeste, released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Constants.VO;
using DataAccess.Context;
using DataTransfer.DTO;
using DataTransfer.Proxy;
using Domain;
using Domain.Administracao;
using Domain.Compras;
using Domain.ContabilidadeGerencial;
using Domain.Estoques;
using Domain.Frota;
using Domain.Imobilizado;
using Newtonsoft.Json;
using VeldeVik.services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Serviço do imobilizado pela classe do serviço: manutenções, depreciações, taxas e contas em
    /// lote, inventário e exclusão de itens, histórico de horímetro e custos de manutenção.
    /// </summary>
    public class ImobilizadoTests : IDisposable
    {
        private readonly BancoDeTeste banco = new BancoDeTeste();
        private readonly ImobilizadoAPIService servico = new ImobilizadoAPIService();

        public void Dispose()
        {
            banco.Dispose();
        }

        private string Sessao
        {
            get { return banco.Sessao.SessionId; }
        }

        private static Stream Corpo(object corpo)
        {
            // The API takes its body as a stream, so the object is serialized to JSON and wrapped
            // as UTF-8 bytes. Corpo(5) sends a bare number.
            return new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(corpo)));
        }

        private static T Dados<T>(ApiResponseDTO resposta)
        {
            // A failing reply stops the test here and shows the service's message. A missing
            // payload becomes the JSON "null", which deserializes to null for reference types, so
            // a "not found" reply can be checked with Assert.Null.
            Assert.True(resposta.IsSucesso, resposta.Mensagem);
            return JsonConvert.DeserializeObject<T>(resposta.Dados ?? "null");
        }

        private static void Falha(ApiResponseDTO resposta, string mensagem)
        {
            Assert.False(resposta.IsSucesso);
            // The message must match exactly, including the trailing "!".
            Assert.Equal(mensagem, resposta.Mensagem);
        }

        private void Grava<T>(T linha) where T : BasicBO
        {
            // The write runs inside banco.Le on the test session, and SubmitChanges is called
            // before returning so later service calls find the row.
            banco.Le(r =>
            {
                WorkingUnit.GetDb().Banco.Tabela<T>().Add(linha);
                r.SubmitChanges();
                return 0;
            });
        }

        private T Le<T>(int id) where T : BasicBO
        {
            // Returns null when no row has the id, which the exclusion checks rely on.
            return banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<T>().FirstOrDefault(o => o.Id == id));
        }

        private List<TransacaoRealizadaBO> Auditoria()
        {
            return banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<TransacaoRealizadaBO>().ToList());
        }

        private ItemDeImobilizadoBO Item(int id, string nome, decimal valor = 0, decimal taxa = 0, decimal residual = 0, string aquisicao = "2024-01-15")
        {
            // Every item belongs to company 1 and is active. Rates and residual default to zero,
            // so an item given only a name has nothing to depreciate.
            var item = new ItemDeImobilizadoBO { Id = id, Nome = nome, IdEmpresa = 1, Ativo = true, DataDeAquisicao = DateTime.Parse(aquisicao), ValorDeAquisicao = valor, TaxaDeDepreciacao = taxa, TaxaDeValorResidual = residual };
            Grava(item);
            return item;
        }

        private int SalvaManutencao(int id, int idItem, string data, string tipo, params object[] itens)
        {
            // Id 0 creates a maintenance. An existing id replaces it with the lines sent, and the
            // new or kept id comes back in an IdentificadorDTO.
            var dto = new
            {
                Id = id,
                IdItemDeImobilizado = idItem,
                Data = data,
                Tipo = tipo,
                Descricao = "Manutenção " + data,
                Itens = itens
            };
            return Dados<IdentificadorDTO>(servico.SalvaManutencaoDeAtivoFixo(Sessao, Corpo(dto))).Id;
        }

        [Fact]
        public void ManutencoesSaoIncluidasAlteradasListadasEExcluidas()
        {
            Item(1, "TRATOR");
            Item(2, "CAMINHÃO");
            // The revision totals 2 × 85.50 + 20 × 32.90 = 171 + 658 = 829.
            var revisao = SalvaManutencao(0, 1, "2026-03-05", "Preventiva", new { Descricao = "Filtro", Quantidade = 2, ValorUnitario = 85.5 }, new { Descricao = "Óleo", Quantidade = 20, ValorUnitario = 32.9 });
            var embreagem = SalvaManutencao(0, 2, "2026-03-12", "Corretiva", new { Descricao = "Kit", Quantidade = 1, ValorUnitario = 4350 });
            SalvaManutencao(0, 1, "2026-04-01", "Corretiva", new { Descricao = "Mangueira", Quantidade = 1, ValorUnitario = 640.25 });
            // Saving embreagem again with two lines brings it to 4350 + 6 × 150 = 5250.
            SalvaManutencao(embreagem, 2, "2026-03-12", "Corretiva", new { Descricao = "Kit", Quantidade = 1, ValorUnitario = 4350 }, new { Descricao = "Mão de obra", Quantidade = 6, ValorUnitario = 150 });

            // An unknown maintenance id and an unknown item id are refused with different
            // messages.
            Falha(servico.SalvaManutencaoDeAtivoFixo(Sessao, Corpo(new { Id = 9, IdItemDeImobilizado = 1, Tipo = "Corretiva" })), "Manutenção não encontrada!");
            Falha(servico.SalvaManutencaoDeAtivoFixo(Sessao, Corpo(new { Id = 0, IdItemDeImobilizado = 9, Tipo = "Corretiva" })), "Item do imobilizado 9 não encontrado!");

            // Only March is listed, so the April maintenance drops out and the total is 829 + 5250
            // = 6079.
            var marco = Dados<ManutencoesDeAtivoFixoDTO>(servico.ListaManutencoesDeAtivoFixo(Sessao, Corpo(new BasicPeriodoDTO(new DateTime(2026, 3, 1), new DateTime(2026, 3, 31)))));
            Assert.Equal(new[] { revisao, embreagem }, marco.Manutencoes.Select(m => m.Id));
            Assert.Equal(829m, marco.Manutencoes[0].ValorTotal);
            Assert.Equal(6079m, marco.ValorTotal);

            var consultada = Dados<ManutencaoDeAtivoFixoDTO>(servico.ConsultaManutencaoDeAtivoFixo(Sessao, embreagem.ToString()));
            Assert.Equal(new[] { 4350m, 900m }, consultada.Itens.Select(i => i.ValorTotal));

            // Um id inexistente desfaz a exclusão inteira.
            Falha(servico.ExcluiManutencoesDeAtivoFixo(Sessao, Corpo(new[] { revisao, 99 })), "Manutenção 99 não encontrada!");
            // Reading the row directly confirms that the revision survived the refused batch.
            Assert.NotNull(Le<ManutencaoDeAtivoFixoBO>(revisao));
            Assert.True(servico.ExcluiManutencoesDeAtivoFixo(Sessao, Corpo(new[] { revisao, embreagem })).IsSucesso);
            // After deletion the query still succeeds, but with an empty payload, read here as
            // null.
            Assert.Null(Dados<ManutencaoDeAtivoFixoDTO>(servico.ConsultaManutencaoDeAtivoFixo(Sessao, revisao.ToString())));

            // Ids follow creation order 1, 2, 3. The refused exclusion leaves no audit row, and
            // the successful one is a single row for both ids.
            var auditoria = Auditoria().Where(t => t.Modulo == "MANUTENÇÕES DO ATIVO FIXO").Select(t => t.Operacao + " " + t.Ids);
            Assert.Equal(new[] { "INCLUSÃO 1", "INCLUSÃO 2", "INCLUSÃO 3", "ALTERAÇÃO 2", "EXCLUSÃO 1,2" }, auditoria);
        }

        [Fact]
        public void DepreciacoesMensaisFechamNoValorDepreciavelSemPerderCentavos()
        {
            // 380.000 a 20% ao ano: 6.333,33... por mês; 20% residual: 304.000 em 48 meses (07/2023 a 06/2027).
            Item(1, "CAMINHÃO", 380000, 20, 20, "2023-07-20");
            // Item 2 depreciates 450000 × 10% / 12 = 3750 a month. Item 3 has no rate and yields
            // no rows.
            Item(2, "TRATOR", 450000, 10, 10);
            Item(3, "SEM TAXA", 1000);

            // January is still listed even though the range starts on the 10th.
            var filtro = new FiltroDepreciacoesDTO { DataInicial = new DateTime(2026, 1, 10), DataFinal = new DateTime(2026, 3, 31) };
            var trimestre = Dados<DepreciacoesDTO>(servico.ListaDepreciacoes(Sessao, Corpo(filtro)));
            Assert.Equal(new[] { 1, 1, 1, 2, 2, 2 }, trimestre.Depreciacoes.Select(d => d.IdItemDeImobilizado));
            // Cents are carried forward: each month is the rounded running total minus the
            // previous one. The 30 months from 07/2023 to 12/2025 give 190000.00, so January
            // (month 31) is 196333.33 - 190000 = 6333.33, February is 202666.67 - 196333.33 =
            // 6333.34 and March is 209000 - 202666.67 = 6333.33.
            Assert.Equal(new[] { 6333.33m, 6333.34m, 6333.33m, 3750m, 3750m, 3750m }, trimestre.Depreciacoes.Select(d => d.Valor));
            Assert.Equal(new[] { 196333.33m, 202666.67m, 209000m }, trimestre.Depreciacoes.Take(3).Select(d => d.ValorAcumulado));
            // Book value after March is 380000 - 209000 = 171000.
            Assert.Equal(171000m, trimestre.Depreciacoes[2].ValorContabil);
            // The quarter totals 19000 + 3 × 3750 = 30250.
            Assert.Equal(30250m, trimestre.ValorTotal);

            filtro = new FiltroDepreciacoesDTO { DataInicial = new DateTime(2027, 5, 1), DataFinal = new DateTime(2027, 12, 31), IdsItens = new List<int> { 1 } };
            var fim = Dados<DepreciacoesDTO>(servico.ListaDepreciacoes(Sessao, Corpo(filtro)));
            // May (month 47) and June (month 48) are the last rows. Nothing follows through
            // December because the 304000 limit is reached.
            Assert.Equal(new[] { 6333.34m, 6333.33m }, fim.Depreciacoes.Select(d => d.Valor));
            Assert.Equal(304000m, fim.Depreciacoes.Last().ValorAcumulado);
            // Book value stops at the 20% residual: 380000 - 304000 = 76000.
            Assert.Equal(76000m, fim.Depreciacoes.Last().ValorContabil);
        }

        [Fact]
        public void TaxaEContasDeDepreciacaoSaoGravadasEmLote()
        {
            Item(1, "TRATOR");
            Item(2, "CAMINHÃO");
            Item(3, "COLHEITADEIRA");
            Grava(new ContaContabilBO { Id = 7, Classificacao = "4.1.03.001", Nome = "DEPRECIAÇÕES" });
            Grava(new ContaContabilBO { Id = 8, Classificacao = "1.2.03.901", Nome = "DEPRECIAÇÃO ACUMULADA" });

            // Each batch call sets one field on every listed item.
            Assert.True(servico.SalvaTaxaDeValorResidual(Sessao, Corpo(new AlteracaoDeTaxaDeValorResidualDTO { IdsItens = new List<int> { 1, 2 }, Taxa = 12.5m })).IsSucesso);
            Assert.True(servico.SalvaContaDebitoDepreciacao(Sessao, Corpo(new AlteracaoDeContaContabilDeImobilizadoDTO { IdsItens = new List<int> { 2, 3 }, IdConta = 7 })).IsSucesso);
            Assert.True(servico.SalvaContaCreditoDepreciacao(Sessao, Corpo(new AlteracaoDeContaContabilDeImobilizadoDTO { IdsItens = new List<int> { 3 }, IdConta = 8 })).IsSucesso);

            // Um item inexistente ou uma conta inexistente não mudam nada.
            Assert.False(servico.SalvaTaxaDeValorResidual(Sessao, Corpo(new AlteracaoDeTaxaDeValorResidualDTO { IdsItens = new List<int> { 3, 9 }, Taxa = 5 })).IsSucesso);
            // Item 3 keeps residual 0 and credit account 8, so neither refused batch changed any
            // of its items.
            Assert.False(servico.SalvaContaCreditoDepreciacao(Sessao, Corpo(new AlteracaoDeContaContabilDeImobilizadoDTO { IdsItens = new List<int> { 3 }, IdConta = 99 })).IsSucesso);

            var itens = new[] { 1, 2, 3 }.Select(Le<ItemDeImobilizadoBO>).ToList();
            Assert.Equal(new[] { 12.5m, 12.5m, 0m }, itens.Select(i => i.TaxaDeValorResidual));
            Assert.Equal(new int?[] { null, 7, 7 }, itens.Select(i => i.IdContaDebitoDepreciacao));
            Assert.Equal(new int?[] { null, null, 8 }, itens.Select(i => i.IdContaCreditoDepreciacao));

            // Only the three successful calls are audited, in call order. The complement names the
            // new rate with two decimals, or the account as classification - name.
            var auditoria = Auditoria().Where(t => t.Modulo == "DEPRECIAÇÕES").ToList();
            Assert.Equal(new[] { "1,2", "2,3", "3" }, auditoria.Select(t => t.Ids));
            // The expected text is built with string.Format under the current culture, so its
            // decimal separator follows the machine's settings.
            Assert.Equal(string.Format("Taxa de valor residual alterada para {0:##0.00}%", 12.5m), auditoria[0].Complemento);
            Assert.Equal("Conta de débito da depreciação alterada para 4.1.03.001 - DEPRECIAÇÕES", auditoria[1].Complemento);
            Assert.Equal("Conta de crédito da depreciação alterada para 1.2.03.901 - DEPRECIAÇÃO ACUMULADA", auditoria[2].Complemento);
        }

        private static Tuple<Action<int>, string> Caso(Action<int> grava, string relacionados)
        {
            // Pairs a writer of one related row, keyed by the item id it receives, with the phrase
            // the refusal message must contain.
            return Tuple.Create(grava, relacionados);
        }

        [Fact]
        public void ItemComRegistrosRelacionadosNaoEExcluido()
        {
            // Each case links to the item whose id equals its position, 1 to 11. The two movement
            // cases differ only in IdTipo, depreciation versus another type, and get different
            // messages. The note case, the 10th, also has a line destined to Estoque, unlike the
            // next test, where every line goes to Imobilizado and the item is deleted.
            var casos = new List<Tuple<Action<int>, string>>
            {
                Caso(id => Grava(new AbastecimentoDeCombustivelBO { Id = id, IdItemDeImobilizado = id }), "abastecimentos de combustíveis relacionados"),
                Caso(id => Grava(new OrdemDeServicoBO { Id = id, Maquinas = { new OrdemDeServicoBO.MaquinaBO { IdItemDeImobilizado = id } } }), "ordens de serviços relacionadas"),
                Caso(id => Grava(new OrdemDeServicoBO.ApontamentoBO { Id = id, IdItemDeImobilizado = id }), "apontamentos de operações relacionados"),
                Caso(id => Grava(new OrdemDeCompraBO { Id = id, Itens = { new OrdemDeCompraBO.ItemBO { IdItemDeImobilizado = id } } }), "ordens de compras relacionadas"),
                Caso(id => Grava(new RequisicaoDeCompraBO { Id = id, Itens = { new RequisicaoDeCompraBO.Item { IdItemDeImobilizado = id } } }), "requisições de compras relacionadas"),
                Caso(id => Grava(new RequisicaoDeMaterialBO { Id = id, ManutencoesDeAtivoFixo = { new RequisicaoDeMaterialBO.ManutencaoBO { IdItemDeImobilizado = id } } }), "requisições de materiais relacionadas"),
                Caso(id => Grava(new ManutencaoAgendadaBO { Id = id, IdItemDeImobilizado = id }), "manutenções agendadas"),
                Caso(id => Grava(new MovimentoDeImobilizadoBO { Id = id, IdItemDeImobilizado = id, IdTipo = TipoDeMovimentoDeImobilizadoVO.Depreciacao.Id }), "depreciações relacionadas"),
                Caso(id => Grava(new MovimentoDeImobilizadoBO { Id = id, IdItemDeImobilizado = id, IdTipo = 9 }), "movimentos relacionados"),
                Caso(id => Grava(new NotaFiscalDeCompraBO { Id = id, Itens = { new NotaFiscalDeCompraBO.Item { Id = 1, IdItemDeImobilizado = id, Destino = "Imobilizado" }, new NotaFiscalDeCompraBO.Item { Id = 2, IdItemDeImobilizado = id, Destino = "Estoque" } } }), "notas fiscais relacionadas"),
                Caso(id => Grava(new ManutencaoDeAtivoFixoBO { Id = id, IdItemDeImobilizado = id, Tipo = "Corretiva" }), "manutenções relacionadas")
            };
            for (var id = 1; id <= casos.Count; id++)
            {
                Item(id, "ITEM " + id);
                casos[id - 1].Item1(id);
                // The bare id is the body, and the message must name the related records exactly.
                Falha(servico.ExcluiItemDoImobilizado(Sessao, Corpo(id)), "Não é possível excluir o item pois existem " + casos[id - 1].Item2 + "!");
                Assert.NotNull(Le<ItemDeImobilizadoBO>(id));
            }
            // A nota recusada fica como estava.
            Assert.Equal(10, Le<NotaFiscalDeCompraBO>(10).Itens[0].IdItemDeImobilizado);
            // An unknown item gets its own not-found message.
            Falha(servico.ExcluiItemDoImobilizado(Sessao, Corpo(99)), "Item do imobilizado 99 não encontrado!");
        }

        [Fact]
        public void ExclusaoDeItemSoltaAsNotasDeImobilizado()
        {
            Item(1, "TRATOR");
            Item(2, "CAMINHÃO");
            Grava(new NotaFiscalDeCompraBO { Id = 1, Itens = { new NotaFiscalDeCompraBO.Item { Id = 1, IdItemDeImobilizado = 1, Destino = "Imobilizado" }, new NotaFiscalDeCompraBO.Item { Id = 2, IdItemDeImobilizado = 2, Destino = "Imobilizado" } } });

            // A note whose lines are all destined to Imobilizado does not block the exclusion.
            Assert.True(servico.ExcluiItemDoImobilizado(Sessao, Corpo(1)).IsSucesso);

            Assert.Null(Le<ItemDeImobilizadoBO>(1));
            // The line that pointed to item 1 is cleared to null, while the line for item 2 is
            // untouched.
            Assert.Equal(new int?[] { null, 2 }, Le<NotaFiscalDeCompraBO>(1).Itens.Select(i => i.IdItemDeImobilizado));
            var itens = Dados<List<ItemDeImobilizadoProxy>>(servico.ListaItensDoImobilizadoProxy(Sessao));
            // Only the remaining item is listed.
            Assert.Equal(new[] { "CAMINHÃO" }, itens.Select(i => i.Nome));
            Assert.Contains(Auditoria(), t => t.Modulo == "INVENTÁRIO DO IMOBILIZADO" && t.Operacao == "EXCLUSÃO" && t.Ids == "1");
        }

        [Fact]
        public void HistoricoDeHorimetroReuneRequisicoesEAbastecimentosPorData()
        {
            Item(1, "CAMINHÃO");
            Item(2, "TRATOR");
            // Readings come from two sources, material requisitions and fuel fills. This one
            // requisition covers both items.
            Grava(new RequisicaoDeMaterialBO { Id = 1, DataDeEmissao = new DateTime(2026, 2, 10), ManutencoesDeAtivoFixo = { new RequisicaoDeMaterialBO.ManutencaoBO { IdItemDeImobilizado = 1, LeituraHorimetro = 88500 }, new RequisicaoDeMaterialBO.ManutencaoBO { IdItemDeImobilizado = 2, LeituraHorimetro = 1510 } } });
            Grava(new AbastecimentoDeCombustivelBO { Id = 1, IdItemDeImobilizado = 1, DataReferencia = new DateTime(2026, 1, 8), Odometro = 88000 });
            // A fill with no odometer value yields no reading.
            Grava(new AbastecimentoDeCombustivelBO { Id = 2, IdItemDeImobilizado = 1, DataReferencia = new DateTime(2026, 1, 9) });

            var historico = Dados<HistoricoDeHorimetroOdometroDTO>(servico.ConsultaHistoricoDeHorimetroOdometro(Sessao, "1"));
            // Item 1's readings come in date order: the January 8 fill (88000) before the February
            // 10 requisition (88500). Item 2's reading of 1510 is not included.
            Assert.Equal(new[] { 88000m, 88500m }, historico.Leituras.Select(l => l.Valor));
            Assert.Equal(new DateTime(2026, 1, 8), historico.Leituras[0].Data);
            // An unknown item gives an empty payload.
            Assert.Null(Dados<HistoricoDeHorimetroOdometroDTO>(servico.ConsultaHistoricoDeHorimetroOdometro(Sessao, "3")));
        }

        [Fact]
        public void CustosDeManutencaoPorItemPeriodoETipo()
        {
            Item(1, "TRATOR");
            Item(2, "CAMINHÃO");
            // In March, item 1 costs 2 × 85.50 = 171 plus 640.25 + 4 × 37.40 = 789.85, so 960.85
            // in all. Item 2 costs 4350, since its April tyres fall outside.
            SalvaManutencao(0, 1, "2026-03-05", "Preventiva", new { Descricao = "Filtro", Quantidade = 2, ValorUnitario = 85.5 });
            SalvaManutencao(0, 1, "2026-03-20", "Corretiva", new { Descricao = "Mangueira", Quantidade = 1, ValorUnitario = 640.25 }, new { Descricao = "Conexão", Quantidade = 4, ValorUnitario = 37.4 });
            SalvaManutencao(0, 2, "2026-03-12", "Corretiva", new { Descricao = "Kit", Quantidade = 1, ValorUnitario = 4350 });
            SalvaManutencao(0, 2, "2026-04-01", "Corretiva", new { Descricao = "Pneu", Quantidade = 2, ValorUnitario = 1900 });

            var filtro = new FiltroDeCustosDeManutencaoAnaliticoDTO { DataInicial = new DateTime(2026, 3, 1), DataFinal = new DateTime(2026, 3, 31) };
            var custos = Dados<CustosDeManutencaoAnaliticoDTO>(servico.ListaCustosDeManutencaoAnalitico(Sessao, Corpo(filtro)));
            // CAMINHÃO comes first even though its id is 2, and the total is 4350 + 960.85 =
            // 5310.85.
            Assert.Equal(new[] { "CAMINHÃO", "TRATOR" }, custos.Itens.Select(i => i.NomeDoItem));
            Assert.Equal(new[] { 4350m, 960.85m }, custos.Itens.Select(i => i.ValorTotal));
            Assert.Equal(5310.85m, custos.ValorTotal);

            // Narrowing to item 1 and Corretiva leaves one item. Its costs are the March 20 lines:
            // 640.25 and 4 × 37.40 = 149.60.
            filtro.IdItemDeImobilizado = 1;
            filtro.Tipo = "Corretiva";
            custos = Dados<CustosDeManutencaoAnaliticoDTO>(servico.ListaCustosDeManutencaoAnalitico(Sessao, Corpo(filtro)));
            Assert.Equal(new[] { 640.25m, 149.6m }, custos.Itens.Single().Custos.Select(c => c.ValorTotal));
            Assert.Equal(789.85m, custos.ValorTotal);
        }
    }
}
