/*
 * Drives sales invoices through VendasAPIService with the shared VendasCadastroDeTeste fixture,
 * which provides soy and corn stock, customers, accounts and a session. Saving a note takes goods
 * out of stock at average cost, posts sale and cost entries under the note's origin, numbers the
 * note per state registration, settles receivable forecasts and records audit entries. A failed
 * save is expected to leave no trace. Other tests read back lists and reports, check single
 * pending approvals per document, and exercise grain contracts, operation natures, sales orders
 * and invoices due. Every test has a new fixture, so ids and numbering start from scratch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain.Administracao;
using Domain.Estoques;
using Domain.Evento;
using Domain.Financeiro;
using Domain.Vendas;
using DataTransfer.DTO;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.VendasCadastroDeTeste;

namespace Tests
{
    /// <summary>
    /// Notas fiscais de saída pelo VendasAPIService: saídas de estoque pelo custo médio, lançamento da venda,
    /// numeração, previsões de contas a receber baixadas, pedidos de aprovação, relatórios e contratos.
    /// </summary>
    public class VendasNotasFiscaisTests : IDisposable
    {
        private readonly VendasCadastroDeTeste vendas = new VendasCadastroDeTeste();

        public void Dispose()
        {
            // Releases the fixture after every test, so the next test starts from new state.
            vendas.Dispose();
        }

        [Fact]
        public void SalvaNotaDeVendaBaixaOEstoquePeloCustoMedioEContabilizaAVenda()
        {
            // Quantities are in kg, soy first, then corn.
            var id = vendas.SalvaNota(NotaDeVenda(30000, 20000));

            // soja: 100000 kg por 180000 (1,80/kg), sai 30000 = 54000; milho: 50000 por 40000 (0,80/kg), sai 20000 = 16000
            Assert.Equal((70000m, 126000m), vendas.Saldo(Soja));
            // Balances are (quantity, value) pairs after the stock leaves at average cost.
            Assert.Equal((30000m, 24000m), vendas.Saldo(Milho));
            // 30000 x 2,10 + 20000 x 1,05 = 84000
            Assert.Equal(new List<(int, decimal, decimal)> { (Clientes, 84000, 0), (Receita, 0, 84000), (Custo, 54000, 0), (Estoque, 0, 54000), (Custo, 16000, 0), (Estoque, 0, 16000) },
                vendas.Partidas(NotaFiscalDeSaidaBO.Origem, id));
            // Each saved note must publish events; two published events are expected for this one
            // note.
            var nota = vendas.Linhas<NotaFiscalDeSaidaBO>().Single();
            Assert.Equal(1, nota.NumeroNotaFiscal);
            Assert.Equal(2, vendas.Linhas<EventoBO>().Count(e => e.DataEHoraDaPublicacao != null));
            // The audit entry stores the note id as text in `Ids`.
            Assert.Contains(vendas.Linhas<TransacaoRealizadaBO>(), t => t.Modulo == "NOTAS FISCAIS DE SAÍDA" && t.Operacao == "INCLUSÃO" && t.Ids == id.ToString());
        }

        [Fact]
        public void AlteracaoDaNotaRefazSaidasELancamentoENumeracaoSegueAUltimaDaInscricao()
        {
            var id = vendas.SalvaNota(NotaDeVenda(30000, 20000));
            var alterada = NotaDeVenda(40000, 20000);
            alterada.Id = id;
            // Keeps the number the note already has, so the change does not take a new number.
            alterada.NumeroNotaFiscal = "1";
            // Saving with an existing id updates the note and returns the same id.
            Assert.Equal(id, vendas.SalvaNota(alterada));

            // The earlier withdrawal is undone before the new one: 100000 - 40000 = 60000 kg, and
            // 180000 - 40000 × 1.80 = 108000.
            Assert.Equal((60000m, 108000m), vendas.Saldo(Soja));
            // Only the two item movements of the altered note remain; the original ones were
            // replaced, not added to.
            Assert.Equal(2, vendas.Linhas<MovimentoDeEstoqueBO>().Count(m => m.Origem == NotaFiscalDeSaidaBO.Origem));
            // The receivable entry is remade with the new total: 40000 × 2.10 + 20000 × 1.05 =
            // 105000.
            Assert.Equal((Clientes, 105000m, 0m), vendas.Partidas(NotaFiscalDeSaidaBO.Origem, id)[0]);

            vendas.SalvaNota(NotaDeVenda(1000, 1000));
            // The next note takes the registration's last number plus one, giving 2.
            Assert.Equal(new[] { 1, 2 }, vendas.Linhas<NotaFiscalDeSaidaBO>().Select(n => n.NumeroNotaFiscal).OrderBy(n => n));
        }

        [Fact]
        public void SaidaAlemDoSaldoDesfazTudo()
        {
            // Corn holds 50000 kg, so taking 60000 kg of item 2 must fail after soy may already
            // have been processed.
            var resposta = vendas.Servico.SalvaNotaFiscalDeSaida(vendas.Sessao, Corpo(NotaDeVenda(30000, 60000)));

            Assert.False(resposta.IsSucesso);
            Assert.StartsWith("Saldo insuficiente do item 2", resposta.Mensagem);
            Assert.Empty(vendas.Linhas<NotaFiscalDeSaidaBO>());
            // Soy keeps its starting balance, so the withdrawal of item 1 was rolled back with the
            // rest.
            Assert.Equal((100000m, 180000m), vendas.Saldo(Soja));
            // as fichas da nota recusada ficam livres para a nota seguinte
            vendas.SalvaNota(NotaDeVenda(30000, 20000));
        }

        [Fact]
        public void NotaDeEntradaDevolveAoEstoqueELiberaAsFichas()
        {
            var devolucao = NotaDeVenda(1000, 500);
            // Type 0 together with the return flag makes this an entry note, which brings goods
            // back into stock.
            devolucao.TipoDeNotaFiscal = 0;
            devolucao.IsDevolucao = true;
            vendas.SalvaNota(devolucao);
            // a ficha devolvida fica livre para a nota seguinte
            vendas.SalvaNota(NotaDeVenda(1000, 500));

            // entra 1000 kg por 2100 (valor da nota), sai 1000 pelo custo médio
            Assert.Equal(101000m - 1000m, vendas.Saldo(Soja).Item1);
            // Reads the stock write-down entries posted for note id 1, the return.
            var baixa = vendas.Partidas(NotaFiscalDeSaidaBO.OrigemBaixaDeEstoque, 1);
            // Returned goods are valued at note value: soy 1000 × 2.10 = 2100 and corn 500 × 1.05
            // = 525, each debiting stock and crediting cost.
            Assert.Equal(new List<(int, decimal, decimal)> { (Estoque, 2100, 0), (Custo, 0, 2100), (Estoque, 525, 0), (Custo, 0, 525) }, baixa);
        }

        [Fact]
        public void DuplicatasBaixamAsPrevisoesETituloNaoPodeSerBaixado()
        {
            // Two forecasts and one title that has already become a real receivable.
            vendas.Inclui(new ContaAReceberBO { Id = 1, Tipo = "Previsao", ValorPrincipal = 100000 }, new ContaAReceberBO { Id = 2, Tipo = "Previsao", ValorPrincipal = 500 },
                new ContaAReceberBO { Id = 3, Tipo = "Titulo", ValorPrincipal = 500 });
            var nota = NotaDeVenda();
            // The first installment settles part of forecast 1; the second settles all of forecast
            // 2.
            nota.Duplicatas = new List<NotaFiscalDeSaidaDTO.DuplicataDTO>
            {
                new NotaFiscalDeSaidaDTO.DuplicataDTO { NumeroParcela = "1", IdPrevisao = 1, FormaDeBaixaDaPrevisao = "Atualizar o valor", Valor = 84000 },
                new NotaFiscalDeSaidaDTO.DuplicataDTO { NumeroParcela = "2", IdPrevisao = 2, FormaDeBaixaDaPrevisao = "Atualizar o valor", Valor = 500 }
            };
            vendas.SalvaNota(nota);

            // Forecast 1 is reduced to 100000 - 84000 = 16000, forecast 2 reaches zero and is
            // gone, and the title is untouched.
            Assert.Equal(new[] { (1, 16000m), (3, 500m) }, vendas.Linhas<ContaAReceberBO>().Select(c => (c.Id, c.ValorPrincipal)).OrderBy(c => c.Id));

            nota.Duplicatas = new List<NotaFiscalDeSaidaDTO.DuplicataDTO> { new NotaFiscalDeSaidaDTO.DuplicataDTO { IdPrevisao = 3, FormaDeBaixaDaPrevisao = "Excluir" } };
            // A forecast of type Titulo can never be settled by a note.
            Falha(vendas.Servico.SalvaNotaFiscalDeSaida(vendas.Sessao, Corpo(nota)), "A previsão 3 não poderá ser baixada por já foi convertida em título!");
            nota.Duplicatas[0].IdPrevisao = 2;
            // Forecast 2 was removed by the first save, so it can no longer be found.
            Falha(vendas.Servico.SalvaNotaFiscalDeSaida(vendas.Sessao, Corpo(nota)), "Previsão 2 não encontrada!");
            // Neither failed save added a note.
            Assert.Single(vendas.Linhas<NotaFiscalDeSaidaBO>());
        }

        [Fact]
        public void AlteracaoDeDuplicatasEVendaAInadimplenteEsperamUmaAprovacaoPorDocumento()
        {
            var id = vendas.SalvaNota(NotaDeVenda());
            var nota = NotaDeVenda();
            nota.Id = id;
            // Asking to change the due dates of a stored note opens an approval request for that
            // note.
            nota.AlteracaoDeDuplicatas = new NotaFiscalDeSaidaDTO.AlteracaoDeDuplicatasDTO { IdNota = id, Justificativa = "30 dias a mais" };
            vendas.SalvaNota(nota);
            // The same request again finds the first one still pending for the document and is
            // refused.
            Falha(vendas.Servico.SalvaNotaFiscalDeSaida(vendas.Sessao, Corpo(nota)), "Alteração de vencimento não permitida porque há outra solicitação pendente para o mesmo documento!");

            // IdOrigem identifies the document, so a second request with the same origin counts as
            // a duplicate.
            var venda = new VendaAInadimplenteDTO { IdOrigem = 7, IdEmpresa = 1, IdCliente = OutroCliente, Valor = 5000 };
            Assert.True(vendas.Servico.SalvaSolicitacaoDeVendaAInadimplente(vendas.Sessao, Corpo(venda)).IsSucesso);
            Falha(vendas.Servico.SalvaSolicitacaoDeVendaAInadimplente(vendas.Sessao, Corpo(venda)), "Há outra solicitação pendente para o mesmo documento!");

            var aprovacoes = vendas.Linhas<AprovacaoBO>();
            // One pending approval is kept per document, each tagged with its operation, document
            // id and company.
            Assert.Equal(new[] { ("ALTERACAO_DUPLICATAS_NF_VENDA", id, 1), ("VENDA_A_INADIMPLENTE", 7, 1) }, aprovacoes.Select(a => (a.Operacao, a.IdDocumento, a.IdEmpresa)));
            Assert.All(aprovacoes, a => Assert.Equal(AprovacaoBO.Pendente, a.Situacao));
        }

        [Fact]
        public void ListaConsultaERelatoriosDasNotas()
        {
            var id = vendas.SalvaNota(NotaDeVenda());
            // A return note of 100 kg each: 100 × 2.10 + 100 × 1.05 = 315.
            var devolucao = NotaDeVenda(100, 100);
            devolucao.IsDevolucao = true;
            vendas.SalvaNota(devolucao);

            var lista = Dados<List<JObject>>(vendas.Servico.ListaNotasFiscaisDeSaida(vendas.Sessao, Corpo(new FiltroDeNotasFiscaisDeSaidaDTO { IdCliente = Cliente })));
            // Both the sale and the return are listed for the customer, in saving order.
            Assert.Equal(new[] { 84000m, 315m }, lista.Select(n => (decimal)n["Valor"]));
            var nota = Dados<NotaFiscalDeSaidaDTO>(vendas.Servico.ConsultaNotaFiscalDeSaida(vendas.Sessao, id.ToString()));
            // Items come back in the order they were saved.
            Assert.Equal(new[] { "SOJA EM GRÃOS", "MILHO EM GRÃOS" }, nota.Itens.Select(i => i.Especificacoes));

            var itens = Dados<List<JObject>>(vendas.Servico.RelatorioDeItens(vendas.Sessao, Corpo(new FiltroDoRelatorioDeItensDeNotasFiscaisDeSaidaDTO { IdItemDeEstoque = Milho })));
            // The corn report lists the 20000 kg of the sale and the 100 kg of the return.
            Assert.Equal(new[] { 20000m, 100m }, itens.Select(i => (decimal)i["Quantidade"]));
            var periodo = Dados<List<JObject>>(vendas.Servico.RelatorioDeVendas(vendas.Sessao, "2026-03-10", "2026-03-10"));
            // Only the sale falls in the sales report; the return note is not in it.
            Assert.Equal(84000m, (decimal)periodo.Single()["Valor"]);
            Assert.Empty(Dados<List<JObject>>(vendas.Servico.RelatorioDeVendas(vendas.Sessao, "2026-03-11", "2026-03-31")));
            // Dates are parsed from the text, so text that is not a date makes the call fail
            // instead of returning an empty list.
            Assert.False(vendas.Servico.RelatorioDeVendas(vendas.Sessao, "ontem", "2026-03-31").IsSucesso);
        }

        [Fact]
        public void ContratosComEntregaAutorizadaEConfirmacoesAFaturar()
        {
            // Contracts A to C belong to the same customer and crop year: A has quantity left and
            // is authorized, B is fully delivered, and C is not authorized. D is for the other
            // customer and year.
            vendas.Inclui(
                new ContratoDeVendaDeGraosBO { Id = 1, IdEmpresa = 1, IdCliente = Cliente, IdAnoAgricola = 5, IdItemDeEstoque = Soja, Numero = "A", Quantidade = 1000, QuantidadeEntregue = 400, IsEntregaAutorizada = true },
                new ContratoDeVendaDeGraosBO { Id = 2, IdEmpresa = 1, IdCliente = Cliente, IdAnoAgricola = 5, IdItemDeEstoque = Soja, Numero = "B", Quantidade = 1000, QuantidadeEntregue = 1000, IsEntregaAutorizada = true },
                new ContratoDeVendaDeGraosBO { Id = 3, IdEmpresa = 1, IdCliente = Cliente, IdAnoAgricola = 5, IdItemDeEstoque = Soja, Numero = "C", Quantidade = 1000 },
                new ContratoDeVendaDeGraosBO { Id = 4, IdEmpresa = 1, IdCliente = OutroCliente, IdAnoAgricola = 6, IdItemDeEstoque = Milho, Numero = "D", Quantidade = 1000, IsEntregaAutorizada = true });
            // Confirmation 2 is already tied to a note, so only confirmation 1 is still to be
            // invoiced.
            vendas.Inclui(new ConfirmacaoDeEntregaBO { Id = 1, IdContratoDeVenda = 1, Data = DiaDaNota, Quantidade = 300 }, new ConfirmacaoDeEntregaBO { Id = 2, IdContratoDeVenda = 1, Data = DiaDaNota, Quantidade = 100, IdNotaFiscalDeSaida = 9 });

            string numeros(ApiResponseDTO r) => string.Join(",", Dados<List<JObject>>(r).Select(c => (string)c["Numero"]));
            // Only A is both authorized and not fully delivered.
            Assert.Equal("A", numeros(vendas.Servico.ListaContratosComEntregaAutorizada(vendas.Sessao, "1", "1", "5")));
            // The year list ignores authorization and remaining quantity.
            Assert.Equal("A,B,C", numeros(vendas.Servico.ListaContratosDoAno(vendas.Sessao, "5")));
            Assert.Equal("D", numeros(vendas.Servico.ListaContratosDoCliente(vendas.Sessao, "1", "2", "6", "2")));
            Assert.Equal("D", numeros(vendas.Servico.ListaContratosDaEmpresaECliente(vendas.Sessao, "1", "2")));
            var confirmacoes = Dados<List<JObject>>(vendas.Servico.ListaConfirmacoesDeEntrega(vendas.Sessao, Corpo(new FiltroDeConfirmacoesDeEntregaDTO { IdCliente = Cliente })));
            // The confirmation already tied to a note is left out, so only the 300 remains.
            Assert.Equal(300m, (decimal)confirmacoes.Single()["Quantidade"]);
        }

        [Fact]
        public void NaturezaDeOperacaoIncluidaConsultadaEExcluida()
        {
            var id = Dados<IdentificadorDTO>(vendas.Servico.SalvaNaturezaDeOperacao(vendas.Sessao, Corpo(new NaturezaDeOperacaoDTO { Descricao = "REMESSA PARA ARMAZENAGEM" }))).Id;
            Assert.Equal("REMESSA PARA ARMAZENAGEM", Dados<NaturezaDeOperacaoDTO>(vendas.Servico.ConsultaNaturezaDeOperacao(vendas.Sessao, id.ToString())).Descricao);
            // The count of 3 includes the new nature, so two already existed.
            Assert.Equal(3, Dados<List<NaturezaDeOperacaoDTO>>(vendas.Servico.ListaNaturezasDeOperacoes(vendas.Sessao)).Count);

            Assert.True(vendas.Servico.ExcluiNaturezaDeOperacao(vendas.Sessao, Corpo(id)).IsSucesso);
            // Once deleted, the lookup succeeds but returns no data.
            Assert.Null(Dados<NaturezaDeOperacaoDTO>(vendas.Servico.ConsultaNaturezaDeOperacao(vendas.Sessao, id.ToString())));
        }

        [Fact]
        public void PedidosAFaturarVendasDoPedidoEFaturasDoMes()
        {
            vendas.Inclui(new PedidoDeVendaBO { Id = 1, IdEmpresa = 1, Numero = "PV-1", IdCliente = Cliente, Data = DiaDaNota }, new PedidoDeVendaBO { Id = 2, IdEmpresa = 1, Numero = "PV-2", IdCliente = Cliente, Data = DiaDaNota });
            var nota = NotaDeVenda();
            // Ties the note to order 1, which takes that order off the list of orders still to
            // invoice.
            nota.IdPedidoDeVenda = 1;
            vendas.SalvaNota(nota);

            var pedidos = Dados<List<JObject>>(vendas.Servico.ListaPedidosDeVenda(vendas.Sessao, Corpo(new FiltroDePedidosDeVendaDTO { IdEmpresa = 1 })));
            // Only PV-2, which has no note yet, is still to be invoiced.
            Assert.Equal("PV-2", (string)pedidos.Single()["Numero"]);
            Assert.Single(Dados<List<JObject>>(vendas.Servico.ListaVendasPorPedido(vendas.Sessao, Corpo(new FiltroDeVendasPorPedidoDTO { IdPedidoDeVenda = 1 }))));
            // The lookup is by company and order number, not by id.
            Assert.Equal(2, Dados<PedidoDeVendaBO>(vendas.Servico.ConsultaPedidoDeVendaDaEmpresaENumero(vendas.Sessao, "1", "PV-2")).Id);

            // a duplicata vence em 09/04/2026
            Assert.Equal(84000m, (decimal)Dados<List<JObject>>(vendas.Servico.ListaFaturas(vendas.Sessao, "2026", "4")).Single()["Valor"]);
            // The installment falls due in the month after the note, so the earlier month has no
            // invoices.
            Assert.Empty(Dados<List<JObject>>(vendas.Servico.ListaFaturas(vendas.Sessao, "2026", "3")));
        }
    }
}
