/*
 * Exercises the agricultural control service end to end against a seeded test database: service
 * orders with their inputs, withdrawals, approvals and closing, labour and fuel entries, input
 * application sheets, and the reports built from them. Each test calls the service with a session
 * id and a JSON body, then checks the stock balances, stored rows, accounting entries and events
 * that result. The constructor seeds every test with the same parameters, year, farm, fields,
 * operations, workers, locations, items and opening stock, so every expected number follows from
 * those seeds. Stock leaves at weighted average cost, so each opening entry fixes one unit price
 * used throughout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DataAccess.Context;
using DataTransfer.DTO;
using DataTransfer.Proxy;
using Domain.Administracao;
using Domain.ContabilidadeGerencial;
using Domain.ControleAgricola;
using Domain.Estoques;
using Domain.Evento;
using Domain.IRPF;
using Newtonsoft.Json;
using VeldeVik.services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Controle agrícola: ordens de serviço (insumos, retiradas, aprovações, encerramento),
    /// apontamentos de mão de obra e de combustível, fichas de aplicação de insumos e relatórios;
    /// saldos, valores e lançamentos conferidos com as entradas.
    /// </summary>
    public class ControleAgricolaTests : IDisposable
    {
        /// <summary>
        /// Storage location ids; the fuel item is stocked at Posto and the crop inputs at Deposito,
        /// and the helpers below default to these.
        /// </summary>
        private const int Deposito = 2, Posto = 1;
        /// <summary>
        /// Stock item ids; the first two are classed as crop protection products, the third as
        /// fertiliser and the fourth as unclassified, which decides what the class-filtered reports
        /// return.
        /// </summary>
        private const int Herbicida = 1, Fungicida = 2, Adubo = 3, Diesel = 4;
        /// <summary>
        /// ContaDaOperacao is the account of both operations and of the IRPF cost account, so
        /// withdrawals and fuel are debited there. ContaDaLavoura belongs to both fields, so
        /// application sheets debit it. ContaDeServicos is the internal services parameter,
        /// credited when an order is closed.
        /// </summary>
        private const int ContaDaOperacao = 902, ContaDaLavoura = 903, ContaDeServicos = 1405;
        /// <summary>
        /// Day of the opening stock entries, also used as the start of the production and report
        /// filters.
        /// </summary>
        private static readonly DateTime Dia = new DateTime(2026, 12, 1);

        /// <summary>
        /// Test database whose Le runs a delegate against a repository; the sessions and the
        /// SessionController calls below name it.
        /// </summary>
        private readonly BancoDeTeste banco = new BancoDeTeste();
        private readonly ControleAgricolaAPIService servico = new ControleAgricolaAPIService();

        /// <summary>
        /// xUnit builds a new instance for every test, so this seed runs before each test and no
        /// test sees another's data.
        /// </summary>
        public ControleAgricolaTests()
        {
            // Parameters: IRPF on, two approvals needed per order, and the account credited for
            // internal services. Others are added per test through Parametro.
            banco.Le(r =>
            {
                var db = WorkingUnit.GetDb().Banco;
                db.Tabela<ParametroDeSistemaBO>().AddRange(new[]
                {
                    new ParametroDeSistemaBO { Id = 1, Nome = "IRPF_ATIVADO", Valor = "S" },
                    new ParametroDeSistemaBO { Id = 2, Nome = "QUANTIDADE_DE_APROVACOES_PARA_OS", Valor = "2" },
                    new ParametroDeSistemaBO { Id = 3, Nome = "CONTA_CONTABIL_SERVICOS_INTERNOS", Valor = ContaDeServicos.ToString() }
                });
                db.Tabela<ContaIRPFBO>().Add(new ContaIRPFBO { Id = 1, Codigo = "2.01", Nome = "DESPESAS DE CUSTEIO", IdsContasContabeis = { ContaDaOperacao } });
                // Year 1 is open and year 2 is closed, so a fuel entry dated within year 2 is
                // refused.
                db.Tabela<AnoAgricolaBO>().Add(new AnoAgricolaBO { Id = 1, Nome = "2026/2027", DataInicial = new DateTime(2026, 7, 1), DataFinal = new DateTime(2027, 6, 30) });
                db.Tabela<AnoAgricolaBO>().Add(new AnoAgricolaBO { Id = 2, Nome = "2025/2026", DataInicial = new DateTime(2025, 7, 1), DataFinal = new DateTime(2026, 6, 30), IsEncerrado = true });
                db.Tabela<FazendaBO>().Add(new FazendaBO { Id = 1, Nome = "FAZENDA BOA VISTA" });
                db.Tabela<LavouraBO>().Add(new LavouraBO { Id = 1, Nome = "TALHÃO 01", IdAnoAgricola = 1, Safra = "VERÃO", IdFazenda = 1, IdCultura = 1, Area = 120, IdContaContabil = ContaDaLavoura });
                db.Tabela<LavouraBO>().Add(new LavouraBO { Id = 2, Nome = "TALHÃO 02", IdAnoAgricola = 1, Safra = "VERÃO", IdFazenda = 1, IdCultura = 1, Area = 80, IdContaContabil = ContaDaLavoura });
                db.Tabela<OperacaoAgricolaBO>().Add(new OperacaoAgricolaBO { Id = 1, Nome = "PULVERIZAÇÃO", IdContaContabil = ContaDaOperacao });
                db.Tabela<OperacaoAgricolaBO>().Add(new OperacaoAgricolaBO { Id = 2, Nome = "ADUBAÇÃO", IdContaContabil = ContaDaOperacao });
                db.Tabela<ColaboradorBO>().Add(new ColaboradorBO { Id = 1, Nome = "JOÃO" });
                db.Tabela<ColaboradorBO>().Add(new ColaboradorBO { Id = 2, Nome = "MARIA" });
                db.Tabela<LocalDeArmazenagemBO>().Add(new LocalDeArmazenagemBO { Id = Posto, Nome = "POSTO" });
                db.Tabela<LocalDeArmazenagemBO>().Add(new LocalDeArmazenagemBO { Id = Deposito, Nome = "DEPÓSITO" });
                db.Tabela<ItemDeEstoqueBO>().AddRange(new[]
                {
                    new ItemDeEstoqueBO { Id = Herbicida, Nome = "HERBICIDA", Classe = "Defensivos Agrícolas", IdContaContabil = 101 },
                    new ItemDeEstoqueBO { Id = Fungicida, Nome = "FUNGICIDA", Classe = "Defensivos Agrícolas", IdContaContabil = 101 },
                    new ItemDeEstoqueBO { Id = Adubo, Nome = "ADUBO", Classe = "Fertilizantes", IdContaContabil = 102 },
                    new ItemDeEstoqueBO { Id = Diesel, Nome = "DIESEL", Classe = "Não Especificada", IdContaContabil = 103 }
                });
                // Opening balances and their unit cost at average price: herbicide 30.00,
                // fungicide 120.00, fertiliser 3.00 and diesel 6.00.
                Entrada(r, Deposito, Herbicida, 1000, 30000);
                Entrada(r, Deposito, Fungicida, 200, 24000);
                Entrada(r, Deposito, Adubo, 5000, 15000);
                Entrada(r, Posto, Diesel, 2000, 12000);
                // The fichas and the seeded rows are kept only once SubmitChanges runs inside this
                // same Le.
                r.SubmitChanges();
                return 0;
            });
        }

        public void Dispose()
        {
            // Releases the test database created for this instance.
            banco.Dispose();
        }

        /// <summary>
        /// Session id of the default user, passed to every service call; the approval test uses it
        /// as the user who included the order.
        /// </summary>
        private string Sessao
        {
            get { return banco.Sessao.SessionId; }
        }

        /// <summary>
        /// Loads the stock card of the item at the location, adds an adjustment entry of the given
        /// quantity and total value, and saves it; the caller must still call SubmitChanges.
        /// </summary>
        private static void Entrada(Repositorio r, int idLocal, int idItem, decimal quantidade, decimal valor)
        {
            var ficha = r.FichasDeEstoque.ConsultaFicha(idLocal, idItem, null, Dia);
            ficha.Entrada("Ajuste", 0, Dia, quantidade, valor);
            r.FichasDeEstoque.SalvaFicha(ficha);
        }

        /// <summary>
        /// Serialises the object to JSON and wraps its UTF-8 bytes in a stream, the request body
        /// form the service methods take.
        /// </summary>
        private static Stream Corpo(object corpo)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(corpo)));
        }

        /// <summary>
        /// Fails the test with the service's own message when the call did not succeed, then reads
        /// the JSON payload as T; a null payload gives null, which the deleted-entry checks rely
        /// on.
        /// </summary>
        private static T Dados<T>(ApiResponseDTO resposta)
        {
            Assert.True(resposta.IsSucesso, resposta.Mensagem);
            return JsonConvert.DeserializeObject<T>(resposta.Dados);
        }

        /// <summary>
        /// Asserts that the call failed and that its message contains the expected text, so a
        /// message with more lines still matches.
        /// </summary>
        private static void Falha(ApiResponseDTO resposta, string mensagem)
        {
            Assert.False(resposta.IsSucesso);
            Assert.Contains(mensagem, resposta.Mensagem);
        }

        /// <summary>
        /// Replaces any parameter of that name with a single new row; the id is one above the
        /// largest that remains, so it never clashes with the seeded ids.
        /// </summary>
        private void Parametro(string nome, string valor)
        {
            banco.Le(r =>
            {
                var tabela = WorkingUnit.GetDb().Banco.Tabela<ParametroDeSistemaBO>();
                tabela.RemoveAll(p => p.Nome == nome);
                tabela.Add(new ParametroDeSistemaBO { Id = tabela.Max(p => p.Id) + 1, Nome = nome, Valor = valor });
                r.SubmitChanges();
                return 0;
            });
        }

        /// <summary>
        /// Order in year 1 on both fields, 120 + 80 = 200 ha, with operation 1 (spraying); callers
        /// change the operation, fields or purchase fields after building it.
        /// </summary>
        private static OrdemDeServicoDTO Ordem(int id, params OrdemDeServicoDTO.InsumoDTO[] insumos)
        {
            return new OrdemDeServicoDTO
            {
                Id = id, DataDeEmissao = new DateTime(2026, 12, 10), IdAnoAgricola = 1, Safra = "VERÃO", IdFazenda = 1, IdCultura = 1, IdOperacaoAgricola = 1,
                Lavouras = { new OrdemDeServicoDTO.LavouraDTO { IdLavoura = 1, Area = 120 }, new OrdemDeServicoDTO.LavouraDTO { IdLavoura = 2, Area = 80 } },
                Insumos = insumos.ToList()
            };
        }

        /// <summary>
        /// Dose is spread over the 200 ha of Ordem, so 400 units give a dose of 2 per ha.
        /// </summary>
        private static OrdemDeServicoDTO.InsumoDTO Insumo(int idItem, decimal quantidade)
        {
            return new OrdemDeServicoDTO.InsumoDTO { IdItemDeEstoque = idItem, Dose = quantidade / 200, Quantidade = quantidade };
        }

        /// <summary>Grava uma ordem de pulverização com herbicida (400) e fungicida (100) nos dois talhões (200 ha).</summary>
        private int OrdemComDoisInsumos()
        {
            // The saved order's id comes back in the IdentificadorDTO; passing id 0 makes the
            // service create a new order.
            return Dados<IdentificadorDTO>(servico.SalvaOrdemDeServico(Sessao, Corpo(Ordem(0, Insumo(Herbicida, 400), Insumo(Fungicida, 100))))).Id;
        }

        /// <summary>
        /// Withdraws the listed items from Deposito for the order, one line per (item, quantity)
        /// pair, and returns the raw response so callers can check success or failure.
        /// </summary>
        private ApiResponseDTO Retira(int idOrdem, params (int item, decimal quantidade)[] itens)
        {
            return servico.RetiraInsumos(Sessao, Corpo(new MovimentacaoDeInsumosDTO
            {
                IdOrdemDeServico = idOrdem, Data = new DateTime(2026, 12, 11), IdLocalDeArmazenagem = Deposito,
                Itens = itens.Select(i => new ItemDeMaterialDTO { IdItemDeEstoque = i.item, Quantidade = i.quantidade }).ToList()
            }));
        }

        /// <summary>
        /// Reads the card with a far-future cutoff so every movement is counted, returning the
        /// remaining quantity and its total value.
        /// </summary>
        private (decimal quantidade, decimal valor) Saldo(int idLocal, int idItem)
        {
            return banco.Le(r =>
            {
                var ficha = r.FichasDeEstoque.ConsultaFicha(idLocal, idItem, null, new DateTime(2100, 1, 1));
                return (ficha.Saldo, ficha.Valor);
            });
        }

        /// <summary>
        /// Accounting entries filtered by their origin text, in stored order; the tests index them
        /// by position.
        /// </summary>
        private List<LancamentoContabilBO> Lancamentos(string origem)
        {
            return banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<LancamentoContabilBO>().Where(l => l.Origem == origem).ToList());
        }

        /// <summary>
        /// Flattens the debit and credit lines to (account, debit, credit) in order, so tuple
        /// comparisons also check the line order.
        /// </summary>
        private static (int conta, decimal debito, decimal credito)[] Partidas(LancamentoContabilBO lancamento)
        {
            return lancamento.Partidas.Select(p => (p.IdContaContabil, p.ValorDebito, p.ValorCredito)).ToArray();
        }

        [Fact]
        public void RetiraInsumos_DaSaidaPeloCustoMedioContabilizaEAtualizaOIrpf()
        {
            // Each test creates its own order because the database starts empty of orders.
            var idOrdem = OrdemComDoisInsumos();

            // The suggestion comes before any withdrawal, so it proposes the full ordered
            // quantities from the location where they are stocked.
            var sugestao = Dados<MovimentacaoDeInsumosDTO>(servico.ConsultaSugestaoDeRetiradaDeInsumos(Sessao, idOrdem.ToString()));
            Assert.Equal(Deposito, sugestao.IdLocalDeArmazenagem);
            Assert.Equal(new[] { (Herbicida, 400m), (Fungicida, 100m) }, sugestao.Itens.Select(i => (i.IdItemDeEstoque, i.Quantidade)));

            // Partial withdrawal: 150 of the 400 herbicide and 40 of the 100 fungicide.
            Assert.True(Retira(idOrdem, (Herbicida, 150), (Fungicida, 40)).IsSucesso);

            // 150 x 30,00 e 40 x 120,00, pelo custo médio das entradas.
            Assert.Equal((850m, 25500m), Saldo(Deposito, Herbicida));
            Assert.Equal((160m, 19200m), Saldo(Deposito, Fungicida));
            // The balance joins ordered and withdrawn figures per item: 400 - 150 = 250 and 100 -
            // 40 = 60 are left to withdraw, at values 4,500 and 4,800.
            var balanco = Dados<BalancoDeOrdemDeServico>(servico.ConsultaBalancoDeOrdemDeServico(Sessao, idOrdem.ToString()));
            Assert.Equal(new[] { (Herbicida, 150m, 4500m, 250m), (Fungicida, 40m, 4800m, 60m) },
                balanco.Itens.Select(i => (i.IdItemDeEstoque, i.QuantidadeRetirada, i.ValorRetirado, i.SaldoARetirar)));
            // One entry per item withdrawn, each debiting the operation's account and crediting
            // the item's account 101 for the value taken out.
            var lancamentos = Lancamentos("MovimentoDeEstoque");
            Assert.Equal(new[] { (ContaDaOperacao, 4500m, 0m), (101, 0m, 4500m) }, Partidas(lancamentos[0]));
            Assert.Equal(new[] { (ContaDaOperacao, 4800m, 0m), (101, 0m, 4800m) }, Partidas(lancamentos[1]));
            // IRPF is on and the operation account is linked to the IRPF cost account, so each
            // stock entry also produces an IRPF record with the same value.
            var irpf = banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<LancamentoIRPFBO>().ToList());
            Assert.Equal(new[] { 4500m, 4800m }, irpf.Select(l => l.ValorSaida));
            // Each IRPF record points back to its accounting entry, in the same order.
            Assert.Equal(lancamentos.Select(l => l.Id), irpf.Select(l => l.IdLancamentoContabil));

            // A sugestão seguinte é o que falta retirar.
            sugestao = Dados<MovimentacaoDeInsumosDTO>(servico.ConsultaSugestaoDeRetiradaDeInsumos(Sessao, idOrdem.ToString()));
            Assert.Equal(new[] { 250m, 60m }, sugestao.Itens.Select(i => i.Quantidade));
        }

        [Fact]
        public void RetiraInsumos_RecusaItemForaDaOrdemSaldoInsuficienteEOrdemEncerrada()
        {
            var idOrdem = OrdemComDoisInsumos();

            // Fertiliser is not among the order's inputs, so the whole withdrawal is refused.
            Falha(Retira(idOrdem, (Adubo, 10)), "não está na ordem de serviço");
            // 1,001 is more than the 1,000 herbicide held, which is refused as well.
            Falha(Retira(idOrdem, (Herbicida, 1001)), "Saldo insuficiente");
            // Neither refusal moved stock or wrote an entry, so the opening balance and an empty
            // entry list remain.
            Assert.Equal((1000m, 30000m), Saldo(Deposito, Herbicida));
            Assert.Empty(Lancamentos("MovimentoDeEstoque"));

            // Closing needs only the order id; once closed, withdrawals are refused.
            Assert.True(servico.EncerraOrdemDeServico(Sessao, Corpo(new EncerramentoDeOrdemDeServicoDTO { IdOrdemDeServico = idOrdem })).IsSucesso);
            Falha(Retira(idOrdem, (Herbicida, 10)), "encerrada");
        }

        [Fact]
        public void SalvaOrdem_ConfereDisponibilidadeERecusaExcluirInsumoJaMovimentado()
        {
            // The stock check on save only happens when this parameter is S.
            Parametro("VALIDAR_DISPONIBILIDADE_INSUMOS_OS", "S");
            // Sem saldo que baste de dois itens, a mensagem traz uma linha por item.
            var resposta = servico.SalvaOrdemDeServico(Sessao, Corpo(Ordem(0, Insumo(Herbicida, 1500), Insumo(Fungicida, 100), Insumo(Adubo, 6000))));
            Falha(resposta, "Estoque insuficiente de HERBICIDA!");
            Assert.Contains("Estoque insuficiente de ADUBO!", resposta.Mensagem);
            Assert.DoesNotContain("FUNGICIDA", resposta.Mensagem);
            // A refused save leaves no order behind.
            Assert.Empty(banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<OrdemDeServicoBO>().ToList()));

            var idOrdem = OrdemComDoisInsumos();
            // Leaves 100 herbicide in stock, more than the 400 ordered.
            Assert.True(Retira(idOrdem, (Herbicida, 900)).IsSucesso);
            // Só o que falta retirar (400 - 900 < 0 não conta) é conferido com o saldo (100 de herbicida).
            Assert.True(servico.SalvaOrdemDeServico(Sessao, Corpo(Ordem(idOrdem, Insumo(Herbicida, 950), Insumo(Fungicida, 100)))).IsSucesso);
            // With 1,001 ordered, 1,001 - 900 = 101 is still to withdraw, more than the 100 left,
            // so it is refused; with 950 only 50 was left.
            Falha(servico.SalvaOrdemDeServico(Sessao, Corpo(Ordem(idOrdem, Insumo(Herbicida, 1001), Insumo(Fungicida, 100)))), "Estoque insuficiente de HERBICIDA!");

            // Dropping the herbicide, which already has withdrawals, is refused.
            Falha(servico.SalvaOrdemDeServico(Sessao, Corpo(Ordem(idOrdem, Insumo(Fungicida, 100)))), "A exclusão de insumos já movimentados não é permitida!");
            // O insumo não movimentado sai; o movimentado mantém a sua linha e as suas retiradas.
            Assert.True(servico.SalvaOrdemDeServico(Sessao, Corpo(Ordem(idOrdem, Insumo(Herbicida, 950)))).IsSucesso);
            var ordem = Dados<OrdemDeServicoDTO>(servico.ConsultaOrdemDeServico(Sessao, idOrdem.ToString()));
            Assert.Equal(new[] { Herbicida }, ordem.Insumos.Select(i => i.IdItemDeEstoque));
            var balanco = Dados<BalancoDeOrdemDeServico>(servico.ConsultaBalancoDeOrdemDeServico(Sessao, idOrdem.ToString()));
            Assert.Equal(900m, balanco.Itens.Single().QuantidadeRetirada);
            // Only successful operations are logged: the first save, the withdrawal and the two
            // accepted changes; the three refused saves left no record.
            Assert.Equal(new[] { "INCLUSÃO", "RETIRADA", "ALTERAÇÃO", "ALTERAÇÃO" }, banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<TransacaoRealizadaBO>().Select(t => t.Operacao).ToList()));
        }

        [Fact]
        public void ApontamentosDeMaoDeObra_SalvaConsultaExcluiESomaAProducaoPorColaborador()
        {
            var idOrdem = OrdemComDoisInsumos();
            // Id 0 creates a labour entry and an existing id updates it in place, returning that
            // same id.
            int Salva(int id, int colaborador, int dia, decimal horas, decimal producao) => Dados<IdentificadorDTO>(servico.SalvaApontamentoDeMaoDeObra(Sessao, Corpo(new ApontamentoDeMaoDeObraDTO
                { Id = id, IdOrdemDeServico = idOrdem, IdColaborador = colaborador, Data = new DateTime(2026, 12, dia), Horas = horas, Producao = producao }))).Id;
            var joao = Salva(0, 1, 11, 8, 60);
            var maria = Salva(0, 2, 12, 6, 45);
            var outro = Salva(0, 2, 13, 2, 5);
            // Updating Maria's entry replaces 6 h / 45 with 7 h / 49 rather than adding a second
            // entry.
            Assert.Equal(maria, Salva(maria, 2, 12, 7, 49));
            // Worker 9 and order 99 were never seeded, so each save is refused with its own
            // message.
            Falha(servico.SalvaApontamentoDeMaoDeObra(Sessao, Corpo(new ApontamentoDeMaoDeObraDTO { IdOrdemDeServico = idOrdem, IdColaborador = 9, Data = Dia })), "Colaborador não encontrado!");
            Falha(servico.SalvaApontamentoDeMaoDeObra(Sessao, Corpo(new ApontamentoDeMaoDeObraDTO { IdOrdemDeServico = 99, IdColaborador = 1, Data = Dia })), "Ordem de serviço não encontrada!");

            var consultado = Dados<ApontamentoDeMaoDeObraDTO>(servico.ConsultaApontamentoDeMaoDeObra(Sessao, maria.ToString()));
            Assert.Equal(("MARIA", 7m, 49m), (consultado.NomeDoColaborador, consultado.Horas, consultado.Producao));
            Assert.True(servico.ExcluiApontamentosDeMaoDeObra(Sessao, Corpo(new[] { outro })).IsSucesso);
            // After deletion the query succeeds with a null payload rather than failing.
            Assert.Null(Dados<ApontamentoDeMaoDeObraDTO>(servico.ConsultaApontamentoDeMaoDeObra(Sessao, outro.ToString())));

            // Production per worker over the month adds up hours and output and divides: João 60 /
            // 8 = 7.5, Maria 49 / 7 = 7 (the deleted entry no longer counts).
            var producao = Dados<List<ProducaoPorColaboradorDTO>>(servico.ListaProducaoPorColaborador(Sessao, Corpo(new FiltroDaProducaoPorColaboradorDTO { DataInicial = Dia, DataFinal = new DateTime(2026, 12, 31) })));
            Assert.Equal(new[] { ("JOÃO", 8m, 60m, 7.5m), ("MARIA", 7m, 49m, 7m) }, producao.Select(p => (p.Colaborador, p.Horas, p.Producao, p.ProducaoPorHora)));
            // Ending the filter on the 11th leaves only João's entry, on the 11th.
            producao = Dados<List<ProducaoPorColaboradorDTO>>(servico.ListaProducaoPorColaborador(Sessao, Corpo(new FiltroDaProducaoPorColaboradorDTO { DataInicial = Dia, DataFinal = new DateTime(2026, 12, 11) })));
            Assert.Equal(new[] { joao }, producao.SelectMany(p => p.Apontamentos).Select(a => a.Id));
        }

        /// <summary>
        /// Fuel entry for worker 1 over 120 ha and 10 hours; it starts at 07:00 on the day it ends,
        /// 17:00 by default, and takes diesel from Posto unless another location, or null, is
        /// given.
        /// </summary>
        private ApontamentoDeOrdemDeServicoDTO Abastecimento(int id, int idOrdem, decimal litros, int? idLocal = Posto, DateTime? termino = null)
        {
            var fim = termino ?? new DateTime(2026, 12, 11, 17, 0, 0);
            return new ApontamentoDeOrdemDeServicoDTO
            {
                Id = id, IdOrdemDeServico = idOrdem, IdColaborador = 1, DataEHoraInicio = fim.Date.AddHours(7),
                DataEHoraTermino = fim, AreaTrabalhada = 120, Horas = 10,
                IdCombustivel = Diesel, IdLocalDeAbastecimento = idLocal, QuantidadeDeCombustivel = litros
            };
        }

        /// <summary>
        /// Stock movements whose origin is an operation entry, that is the fuel taken out by the
        /// entries.
        /// </summary>
        private List<MovimentoDeEstoqueBO> MovimentosDoApontamento()
        {
            return banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<MovimentoDeEstoqueBO>().Where(m => m.Origem == "Apontamento de OS").ToList());
        }

        [Fact]
        public void ApontamentoDeOperacao_BaixaOCombustivelContabilizaSubstituiEExclui()
        {
            var idOrdem = OrdemComDoisInsumos();
            // 150 L of diesel at 6.00 leaves 1,850 L worth 11,100.
            var id = Dados<IdentificadorDTO>(servico.SalvaApontamentoDeOperacao(Sessao, Corpo(Abastecimento(0, idOrdem, 150)))).Id;
            Assert.Equal((1850m, 11100m), Saldo(Posto, Diesel));
            // The entry's fuel value is the value of its stock withdrawal: 150 x 6.00 = 900.
            Assert.Equal(900m, Dados<ApontamentoDeOrdemDeServicoDTO>(servico.ConsultaApontamentoDeOperacao(Sessao, id.ToString())).ValorDoCombustivel);

            // A mesma origem e local: a saída e o lançamento são substituídos, não repetidos.
            Assert.True(servico.SalvaApontamentoDeOperacao(Sessao, Corpo(Abastecimento(id, idOrdem, 180))).IsSucesso);
            // With 180 L the previous 150 L go back and 180 come out, 2,000 - 180 = 1,820, worth
            // 10,920, and a single movement remains.
            Assert.Equal((1820m, 10920m), Saldo(Posto, Diesel));
            Assert.Equal(new[] { 180m }, MovimentosDoApontamento().Select(m => m.Quantidade));
            var lancamento = Lancamentos("Apontamento de OS").Single();
            // Fuel is debited to the operation's account and credited to the diesel account 103,
            // for 180 x 6.00 = 1,080, dated on the day the entry ends.
            Assert.Equal(new[] { (ContaDaOperacao, 1080m, 0m), (103, 0m, 1080m) }, Partidas(lancamento));
            Assert.Equal(new DateTime(2026, 12, 11), lancamento.DataReferencia);

            // Outro local: a saída anterior sai do posto.
            banco.Le(r => { var p = r.FichasDeEstoque.ConsultaFicha(Deposito, Diesel, null, Dia); p.Entrada("Ajuste", 0, Dia, 100, 700); r.FichasDeEstoque.SalvaFicha(p); r.SubmitChanges(); return 0; });
            Assert.True(servico.SalvaApontamentoDeOperacao(Sessao, Corpo(Abastecimento(id, idOrdem, 50, Deposito))).IsSucesso);
            // Posto is back to its opening balance, and Deposito gives out 50 x 7.00 = 350.
            Assert.Equal((2000m, 12000m), Saldo(Posto, Diesel));
            Assert.Equal((50m, 350m), Saldo(Deposito, Diesel));
            Assert.Equal(350m, Lancamentos("Apontamento de OS").Single().Partidas[0].ValorDebito);

            // Sem combustível, a saída e o lançamento anteriores saem; sem lançamento, o local muda.
            Assert.True(servico.SalvaApontamentoDeOperacao(Sessao, Corpo(Abastecimento(id, idOrdem, 0, Deposito))).IsSucesso);
            // Zero litres returns the 50 L to Deposito and removes the entry, leaving only the 100
            // L added above.
            Assert.Equal((100m, 700m), Saldo(Deposito, Diesel));
            Assert.Empty(Lancamentos("Apontamento de OS"));
            // With no fuel and no entry, moving the location to Posto succeeds with nothing to
            // reverse.
            Assert.True(servico.SalvaApontamentoDeOperacao(Sessao, Corpo(Abastecimento(id, idOrdem, 0, Posto))).IsSucesso);

            // A null location with fuel given is refused.
            Falha(servico.SalvaApontamentoDeOperacao(Sessao, Corpo(Abastecimento(0, idOrdem, 60, null))), "Informe o combustível, o local de abastecimento e o término");
            // Ending at 06:00 comes before the 07:00 start set by Abastecimento.
            Falha(servico.SalvaApontamentoDeOperacao(Sessao, Corpo(Abastecimento(0, idOrdem, 60, Posto, new DateTime(2026, 12, 11, 6, 0, 0)))), "anterior ao início");
            Falha(servico.ExcluiApontamentosDeOperacoes(Sessao, Corpo(new[] { 99 })), "Apontamentos não encontrados!");

            // Deleting the entry also removes its stock movements and accounting entry.
            Assert.True(servico.ExcluiApontamentosDeOperacoes(Sessao, Corpo(new[] { id })).IsSucesso);
            Assert.Empty(MovimentosDoApontamento());
            Assert.Empty(Lancamentos("Apontamento de OS"));
            Assert.Equal((100m, 700m), Saldo(Deposito, Diesel));
            // Id 99 was refused above; the deleted entry now returns null.
            Assert.Null(Dados<ApontamentoDeOrdemDeServicoDTO>(servico.ConsultaApontamentoDeOperacao(Sessao, id.ToString())));
        }

        [Fact]
        public void ApontamentoDeOperacao_RecusaAnoAgricolaEncerrado()
        {
            var idOrdem = OrdemComDoisInsumos();
            // Diesel is added at Posto within the closed year, so the refusal below comes from the
            // closed year and not from stock.
            banco.Le(r => { var p = r.FichasDeEstoque.ConsultaFicha(Posto, Diesel, null, new DateTime(2026, 6, 1)); p.Entrada("Ajuste", 0, new DateTime(2026, 6, 1), 100, 500); r.FichasDeEstoque.SalvaFicha(p); r.SubmitChanges(); return 0; });
            // The end time falls inside year 2, which is closed, so the save is refused by name
            // and leaves no movement and no entry.
            Falha(servico.SalvaApontamentoDeOperacao(Sessao, Corpo(Abastecimento(0, idOrdem, 10, Posto, new DateTime(2026, 6, 20, 17, 0, 0)))), "O ano agrícola 2025/2026 está encerrado!");
            Assert.Empty(MovimentosDoApontamento());
            Assert.Empty(banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<OrdemDeServicoBO.ApontamentoBO>().ToList()));

            // Um apontamento lançado num ano que depois se encerra não se exclui mais.
            var id = Dados<IdentificadorDTO>(servico.SalvaApontamentoDeOperacao(Sessao, Corpo(Abastecimento(0, idOrdem, 10)))).Id;
            // Closing year 1 after the entry was saved; deleting the entry is then refused, and
            // its fuel movement stays.
            banco.Le(r => { WorkingUnit.GetDb().Banco.Tabela<AnoAgricolaBO>().First(a => a.Id == 1).IsEncerrado = true; r.SubmitChanges(); return 0; });
            Falha(servico.ExcluiApontamentosDeOperacoes(Sessao, Corpo(new[] { id })), "O ano agrícola 2026/2027 está encerrado!");
            Assert.Single(MovimentosDoApontamento());
        }

        [Fact]
        public void AprovaOrdem_RecusaQuemJaRegistrouNaOrdemEAlemDaQuantidade()
        {
            var idOrdem = OrdemComDoisInsumos();
            // Approves as a separate user through a session made for that call; the finally block
            // removes the session even if the call throws.
            ApiResponseDTO Aprova(UsuarioBO usuario)
            {
                var sessao = SessionController.CreateSession(banco.Nome, usuario, null);
                try { return servico.AprovaOrdemDeServico(sessao.SessionId, Corpo(idOrdem)); }
                finally { SessionController.RemoveSession(sessao); }
            }
            // Saves a new user in the test database and returns it so it can be given a session.
            UsuarioBO Usuario(string nome) => banco.Le(r => { var u = new UsuarioBO { Nome = nome, Senha = "x" }; r.Usuarios.SalvaUsuario(u); r.SubmitChanges(); return u; });

            // Quem incluiu a ordem não a aprova.
            Falha(servico.AprovaOrdemDeServico(Sessao, Corpo(idOrdem)), "Um usuário só pode aprovar cada OS uma única vez!");
            var maria = Usuario("MARIA");
            Assert.True(Aprova(maria).IsSucesso);
            Falha(Aprova(maria), "Um usuário só pode aprovar cada OS uma única vez!");
            Assert.True(Aprova(Usuario("PEDRO")).IsSucesso);
            // The parameter asks for two approvals; after Maria and Pedro a third user is refused
            // and the count stays at 2.
            Falha(Aprova(Usuario("ANA")), "A ordem já contém as aprovações necessárias!");
            Assert.Equal(2, Dados<OrdemDeServicoDTO>(servico.ConsultaOrdemDeServico(Sessao, idOrdem.ToString())).NumeroDeAprovacoes);
        }

        [Fact]
        public void EncerraOrdem_AplicaAMedicaoEContabilizaOServicoInternoComOParametro()
        {
            // An order with operation 2, a purchase order and pending payment; saved twice below,
            // giving two separate orders with the same content.
            var terceirizada = Ordem(0, Insumo(Adubo, 2000));
            terceirizada.IdOperacaoAgricola = 2;
            terceirizada.IdOrdemDeCompra = 77;
            terceirizada.SituacaoDePagamento = "Pendente";
            var comServico = Dados<IdentificadorDTO>(servico.SalvaOrdemDeServico(Sessao, Corpo(terceirizada))).Id;
            var semServico = Dados<IdentificadorDTO>(servico.SalvaOrdemDeServico(Sessao, Corpo(terceirizada))).Id;
            var propria = OrdemComDoisInsumos();

            // Closed before the internal services parameter is on: the measurement gives 200 x 90
            // = 18,000 but no accounting entry.
            Assert.True(servico.EncerraOrdemDeServico(Sessao, Corpo(new EncerramentoDeOrdemDeServicoDTO { IdOrdemDeServico = semServico, Medicao = new EncerramentoDeOrdemDeServicoDTO.MedicaoDTO { Quantidade = 200, PrecoUnitario = 90 } })).IsSucesso);
            Assert.Empty(Lancamentos("OrdemDeServico"));

            // From now on, closing an order that has a purchase order writes an internal services
            // entry.
            Parametro("HABILITAR_CONTRATOS_DE_SERVICOS_INTERNOS", "S");
            var encerramento = new EncerramentoDeOrdemDeServicoDTO { IdOrdemDeServico = comServico, DataDeEncerramento = new DateTime(2026, 12, 14), Medicao = new EncerramentoDeOrdemDeServicoDTO.MedicaoDTO { Quantidade = 200, PrecoUnitario = 95.5m } };
            // The entry is dated on the given closing day and debits the operation's account,
            // crediting the internal services account.
            Assert.True(servico.EncerraOrdemDeServico(Sessao, Corpo(encerramento)).IsSucesso);
            // 95,50 por hectare nos 200 ha.
            var lancamento = Lancamentos("OrdemDeServico").Single();
            Assert.Equal((comServico, new DateTime(2026, 12, 14)), (lancamento.IdOrigem, lancamento.DataReferencia.Value));
            Assert.Equal(new[] { (ContaDaOperacao, 19100m, 0m), (ContaDeServicos, 0m, 19100m) }, Partidas(lancamento));
            // Closing twice is refused, and so is saving a closed order.
            Falha(servico.EncerraOrdemDeServico(Sessao, Corpo(encerramento)), "A ordem de serviço já está encerrada!");
            Falha(servico.SalvaOrdemDeServico(Sessao, Corpo(Ordem(comServico, Insumo(Adubo, 2000)))), "encerrada");

            // Sem ordem de compra não há serviço interno; sem medição o valor por hectare fica.
            Assert.True(servico.EncerraOrdemDeServico(Sessao, Corpo(new EncerramentoDeOrdemDeServicoDTO { IdOrdemDeServico = propria })).IsSucesso);
            Assert.Single(Lancamentos("OrdemDeServico"));
            var ordens = Dados<List<OrdemDeServicoProxy>>(servico.ListaOrdensDeServicosTerceirizadas(Sessao, "Pendente"));
            // Both outsourced orders are pending and closed, valued by their measurements: 19,100
            // and 18,000; none is listed as paid.
            Assert.Equal(new[] { (comServico, "Encerrada", 19100m), (semServico, "Encerrada", 18000m) }, ordens.Select(o => (o.Id, o.Situacao, o.ValorTotal)));
            Assert.Empty(Dados<List<OrdemDeServicoProxy>>(servico.ListaOrdensDeServicosTerceirizadas(Sessao, "Pago")));
        }

        /// <summary>
        /// Sheet for year 1 and farm 1 drawing from Deposito; field 1 has 120 ha and any other
        /// field 80 ha, and the dose is the total quantity divided by that area.
        /// </summary>
        private FichaDeAplicacaoDeInsumosDTO Ficha(int id, params (Guid uid, int lavoura, int item, decimal quantidade)[] aplicacoes)
        {
            return new FichaDeAplicacaoDeInsumosDTO
            {
                Id = id, IdAnoAgricola = 1, IdFazenda = 1, IdLocalDeArmazenagem = Deposito, DataDaAplicacao = new DateTime(2026, 12, 13), Responsavel = "JOÃO",
                Aplicacoes = aplicacoes.Select(a => new FichaDeAplicacaoDeInsumosDTO.AplicacaoDTO { Uid = a.uid, IdLavoura = a.lavoura, IdItemDeEstoque = a.item, Area = a.lavoura == 1 ? 120 : 80, Dose = a.quantidade / (a.lavoura == 1 ? 120 : 80), QuantidadeTotal = a.quantidade }).ToList()
            };
        }

        [Fact]
        public void SalvaFichaDeAplicacao_SubstituiSaidasELancamentoEPublicaOsEventos()
        {
            // Guid.Empty marks new applications; stock leaves at average cost: herbicide 180 x 30
            // = 5,400, fertiliser 1,600 x 3 = 4,800.
            var id = Dados<IdentificadorDTO>(servico.SalvaFichaDeAplicacaoDeInsumos(Sessao, Corpo(Ficha(0, (Guid.Empty, 1, Herbicida, 180), (Guid.Empty, 2, Adubo, 1600))))).Id;
            Assert.Equal((820m, 24600m), Saldo(Deposito, Herbicida));
            Assert.Equal((3400m, 10200m), Saldo(Deposito, Adubo));
            var lancamento = Lancamentos("FichaDeAplicacaoDeInsumos").Single();
            // One entry for the sheet, with a debit to the field's account and a credit to the
            // item's account for each application, in application order.
            Assert.Equal(new[] { (ContaDaLavoura, 5400m, 0m), (101, 0m, 5400m), (ContaDaLavoura, 4800m, 0m), (102, 0m, 4800m) }, Partidas(lancamento));
            var eventos = banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<EventoBO>().ToList());
            // One event per item moved, carrying the balance left after the withdrawal, each
            // already marked as published; sorted by balance before comparing.
            Assert.Equal(new[] { (Adubo, 3400m), (Herbicida, 820m) }, eventos.Select(e => (e.IdItemDeEstoque, e.Saldo)).OrderByDescending(e => e.Item2));
            Assert.All(eventos, e => Assert.NotNull(e.DataEHoraDaPublicacao));

            // A alteração refaz as saídas: 180 passa a 210 de herbicida, e o adubo sai da ficha.
            var uid = banco.Le(r => r.FichasDeAplicacaoDeInsumos.ConsultaFicha(id).Aplicacoes[0].Uid);
            Assert.True(servico.SalvaFichaDeAplicacaoDeInsumos(Sessao, Corpo(Ficha(id, (uid, 1, Herbicida, 210), (Guid.Empty, 2, Fungicida, 10)))).IsSucesso);
            // The earlier withdrawals are reversed and the new ones made: 1,000 - 210 = 790
            // herbicide worth 23,700, 200 - 10 = 190 fungicide worth 22,800, and fertiliser fully
            // returned.
            Assert.Equal((790m, 23700m), Saldo(Deposito, Herbicida));
            Assert.Equal((190m, 22800m), Saldo(Deposito, Fungicida));
            Assert.Equal((5000m, 15000m), Saldo(Deposito, Adubo));
            lancamento = Lancamentos("FichaDeAplicacaoDeInsumos").Single();
            // The sheet's single entry now debits 210 x 30 = 6,300 and 10 x 120 = 1,200.
            Assert.Equal(new[] { 6300m, 1200m }, lancamento.Partidas.Where(p => p.ValorDebito > 0).Select(p => p.ValorDebito));
            // The kept uid still points to the same sheet.
            Assert.Equal(id, banco.Le(r => r.FichasDeAplicacaoDeInsumos.ConsultaAplicacao(uid)).IdFicha);

            // 5,000 herbicide exceeds stock; a sheet with no applications is refused.
            Falha(servico.SalvaFichaDeAplicacaoDeInsumos(Sessao, Corpo(Ficha(id, (uid, 1, Herbicida, 5000)))), "Saldo insuficiente");
            Falha(servico.SalvaFichaDeAplicacaoDeInsumos(Sessao, Corpo(Ficha(0))), "Informe as aplicações da ficha!");
            var outraFazenda = Ficha(0, (Guid.Empty, 1, Herbicida, 1));
            outraFazenda.IdFazenda = 2;
            // Farm 2 does not exist, so field 1 is not found in the sheet's farm and year; none of
            // these refusals change the herbicide balance.
            Falha(servico.SalvaFichaDeAplicacaoDeInsumos(Sessao, Corpo(outraFazenda)), "não encontrada na fazenda e ano agrícola da ficha");
            Assert.Equal((790m, 23700m), Saldo(Deposito, Herbicida));
        }

        [Fact]
        public void SalvasRecusadasPorSaldo_NaoDeixamAFichaBloqueada()
        {
            var idOrdem = OrdemComDoisInsumos();
            // Each refusal for stock is followed by a smaller save of the same item that must
            // succeed.
            Falha(servico.SalvaApontamentoDeOperacao(Sessao, Corpo(Abastecimento(0, idOrdem, 5000))), "Saldo insuficiente");
            Assert.True(servico.SalvaApontamentoDeOperacao(Sessao, Corpo(Abastecimento(0, idOrdem, 10))).IsSucesso);
            Falha(servico.SalvaFichaDeAplicacaoDeInsumos(Sessao, Corpo(Ficha(0, (Guid.Empty, 1, Herbicida, 5000)))), "Saldo insuficiente");
            Assert.True(servico.SalvaFichaDeAplicacaoDeInsumos(Sessao, Corpo(Ficha(0, (Guid.Empty, 1, Herbicida, 10)))).IsSucesso);
        }

        [Fact]
        public void RelatoriosEConsultas_PeloProgramaIniciado()
        {
            // Service name used to build the routes for the requests through ServidorDeTeste.
            const string Servico = "ControleAgricolaAPIService";
            var pulverizacao = OrdemComDoisInsumos();
            var adubacao = Ordem(0, Insumo(Adubo, 2000));
            adubacao.IdOperacaoAgricola = 2;
            adubacao.Lavouras.RemoveAt(0);
            // The fertilising order covers only field 2, 80 ha, because field 1 was removed.
            var idAdubacao = Dados<IdentificadorDTO>(servico.SalvaOrdemDeServico(Sessao, Corpo(adubacao))).Id;
            Assert.True(Retira(pulverizacao, (Herbicida, 150), (Fungicida, 40)).IsSucesso);
            Assert.True(servico.SalvaApontamentoDeMaoDeObra(Sessao, Corpo(new ApontamentoDeMaoDeObraDTO { IdOrdemDeServico = pulverizacao, IdColaborador = 1, Data = Dia, Horas = 8, Producao = 60 })).IsSucesso);
            Assert.True(servico.SalvaApontamentoDeOperacao(Sessao, Corpo(Abastecimento(0, pulverizacao, 150))).IsSucesso);
            Assert.True(servico.SalvaFichaDeAplicacaoDeInsumos(Sessao, Corpo(Ficha(0, (Guid.Empty, 1, Herbicida, 180), (Guid.Empty, 2, Adubo, 1600)))).IsSucesso);
            // A requisition that lists the fertilising order, so only the spraying order lacks
            // one.
            banco.Le(r => { WorkingUnit.GetDb().Banco.Tabela<RequisicaoDeMaterialBO>().Add(new RequisicaoDeMaterialBO { Id = 1, Ordens = { new RequisicaoDeMaterialBO.OrdemBO { IdOrdemDeServico = idAdubacao } } }); r.SubmitChanges(); return 0; });

            // Route segments give year 1 and the season; the spraying line adds inputs 4,500 +
            // 4,800 = 9,300 and fuel 150 x 6 = 900 for 10,200, over 200 ha gives 51 per ha, with 8
            // labour hours.
            var detalhado = ServidorDeTeste.Le(Servico, "GeraRelatorioDetalhadoDeOperacoesAgricolas/" + Sessao + "/1/VERÃO").Dados<List<OperacaoAgricolaDetalhadaDTO>>();
            var linha = detalhado.First(o => o.IdOrdemDeServico == pulverizacao);
            // Insumos 4.500 + 4.800 e 150 L de diesel a 6,00, nos 200 ha.
            Assert.Equal((9300m, 900m, 10200m, 51m, 8m), (linha.Insumos.Sum(i => i.Valor), linha.ValorDoCombustivel, linha.CustoTotal, linha.CustoPorHa, linha.HorasDeMaoDeObra));
            Assert.Equal("TALHÃO 01, TALHÃO 02", linha.Lavouras);
            // No order is in the other season, so the report comes back empty.
            Assert.Empty(ServidorDeTeste.Le(Servico, "GeraRelatorioDetalhadoDeOperacoesAgricolas/" + Sessao + "/1/INVERNO").Dados<List<OperacaoAgricolaDetalhadaDTO>>());

            // This set of filter segments returns only the fertilising order, with its 80 ha; the
            // all-zero route returns both orders.
            var lista = ServidorDeTeste.Le(Servico, "ListaOrdensDeServicos/" + Sessao + "/1/VERÃO/1/1/2").Dados<List<OrdemDeServicoProxy>>();
            Assert.Equal(new[] { (idAdubacao, "ADUBAÇÃO", 80m) }, lista.Select(o => (o.Id, o.Operacao, o.Area)));
            Assert.Equal(2, ServidorDeTeste.Le(Servico, "ListaOrdensDeServicos/" + Sessao + "/0/0/0/0/0").Dados<List<OrdemDeServicoProxy>>().Count);
            Assert.Equal(new[] { pulverizacao }, ServidorDeTeste.Le(Servico, "ListaOrdensDeServicosSemRequisicao/" + Sessao).Dados<List<OrdemDeServicoProxy>>().Select(o => o.Id));
            // Only inputs classed as crop protection products are listed, so the fertilising order
            // contributes nothing; the fertigation list keeps only the fertiliser.
            var defensivos = ServidorDeTeste.Posta(Servico, "ListaOrdensDeServicosDeDefensivos/" + Sessao, new[] { pulverizacao, idAdubacao }).Dados<List<OrdemDeServicoDTO>>();
            Assert.Equal(new[] { (pulverizacao, "HERBICIDA"), (pulverizacao, "FUNGICIDA") }, defensivos.SelectMany(o => o.Insumos.Select(i => (o.Id, i.Nome))));
            var fertirrigacao = ServidorDeTeste.Posta(Servico, "ListaOrdensDeServicosDeFertirrigacao/" + Sessao, new[] { pulverizacao, idAdubacao }).Dados<List<OrdemDeServicoDTO>>();
            Assert.Equal(new[] { (idAdubacao, "ADUBO") }, fertirrigacao.SelectMany(o => o.Insumos.Select(i => (o.Id, i.Nome))));
            // The tree has one year, with a single branch at each of the next two levels down to
            // the farm, then one node per operation holding one order each.
            var arvore = ServidorDeTeste.Le(Servico, "ConsultaArvoreDeOrdensDeServicos/" + Sessao).Dados<ArvoreDeOrdensDeServicosDTO>();
            var fazenda = arvore.Nos.Single().Nos.Single().Nos.Single();
            Assert.Equal(("2026/2027", "FAZENDA BOA VISTA"), (arvore.Nos[0].Nome, fazenda.Nome));
            Assert.Equal(new[] { ("PULVERIZAÇÃO", pulverizacao), ("ADUBAÇÃO", idAdubacao) }, fazenda.Nos.Select(n => (n.Nome, n.Nos.Single().IdOrdemDeServico.Value)));

            // Applications come from the sheet, valued at average cost: 180 x 30 = 5,400 and 1,600
            // x 3 = 4,800.
            var aplicacoes = ServidorDeTeste.Le(Servico, "ListaAplicacoesDeInsumos/" + Sessao + "/1/0").Dados<List<AplicacaoDeInsumoDTO>>();
            // 180 L de herbicida (30,00) e 1.600 kg de adubo (3,00).
            Assert.Equal(new[] { ("TALHÃO 01", "HERBICIDA", 180m, 5400m), ("TALHÃO 02", "ADUBO", 1600m, 4800m) }, aplicacoes.Select(a => (a.Lavoura, a.Item, a.QuantidadeTotal, a.Valor)));
            var quadro = ServidorDeTeste.Posta(Servico, "ConsultaQuadroDeInsumosAplicados/" + Sessao, new FiltroDoQuadroDeInsumosAplicadosDTO { IdAnoAgricola = 1, Safra = "VERÃO" }).Dados<QuadroDeInsumosAplicadosDTO>();
            // Dose per hectare is the quantity over the field's area: 180 / 120 = 1.5 and 1,600 /
            // 80 = 20.
            Assert.Equal(new[] { ("TALHÃO 01", "HERBICIDA", 1.5m), ("TALHÃO 02", "ADUBO", 20m) }, quadro.Linhas.Select(l => (l.Lavoura, l.Item, l.DosePorHa)));
            // Only the herbicide is a crop protection product; the fertiliser is left out.
            var aplicacoesDeDefensivos = ServidorDeTeste.Posta(Servico, "ListaAplicacoesDeDefensivos/" + Sessao, new FiltroDoRelatorioDeAplicacoesDeDefensivosDTO { DataInicial = Dia, DataFinal = new DateTime(2026, 12, 31) }).Dados<List<AplicacaoDeInsumoDTO>>();
            Assert.Equal(new[] { "HERBICIDA" }, aplicacoesDeDefensivos.Select(a => a.Item));
            // A one-day range keeps only the labour entry on that day, giving a single worker.
            Assert.Single(ServidorDeTeste.Posta(Servico, "ListaProducaoPorColaborador/" + Sessao, new FiltroDaProducaoPorColaboradorDTO { DataInicial = Dia, DataFinal = Dia }).Dados<List<ProducaoPorColaboradorDTO>>());
        }
    }
}
