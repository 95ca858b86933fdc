using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BusinessObjects.service;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Administracao;
using Domain.ContabilidadeGerencial;
using Domain.ControleAgricola;
using Domain.Estoques;
using Newtonsoft.Json;
using RemoteMobileDataTransfer.DTO;
using RemoteMobileDataTransfer.Events;
using VeldeVik.services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Aplicativo móvel: login (recusado pela licença), download, aplicações de insumos, retiradas e
    /// devoluções, apontamentos, encerramento e aprovação de OS, pela classe do serviço; saldos,
    /// valores e lançamentos conferidos com as entradas.
    /// </summary>
    public class MobileTests : IDisposable
    {
        private const int Deposito = 2, Posto = 3, Fazenda = 1, Lavoura = 1, Operacao = 1;
        private const int Herbicida = 1, Adubo = 2, Diesel = 3;
        private const int ContaInsumos = 11, ContaDiesel = 12, ContaLavoura = 21, ContaOperacao = 31;
        private static readonly DateTime Dia = new DateTime(2026, 3, 10);

        private readonly BancoDeTeste banco = new BancoDeTeste();
        private readonly MobileAPIService servico = new MobileAPIService();

        public MobileTests()
        {
            banco.Le(r =>
            {
                var db = WorkingUnit.GetDb().Banco;
                db.Tabela<FazendaBO>().Add(new FazendaBO { Id = Fazenda, Nome = "FAZENDA" });
                db.Tabela<LavouraBO>().Add(new LavouraBO { Id = Lavoura, Nome = "TALHÃO 1", IdAnoAgricola = 1, IdFazenda = Fazenda, Area = 100, IdContaContabil = ContaLavoura });
                db.Tabela<OperacaoAgricolaBO>().Add(new OperacaoAgricolaBO { Id = Operacao, Nome = "PULVERIZAÇÃO", IdContaContabil = ContaOperacao });
                db.Tabela<ItemDeEstoqueBO>().Add(new ItemDeEstoqueBO { Id = Herbicida, Nome = "HERBICIDA", IdTipo = 1, IdContaContabil = ContaInsumos });
                db.Tabela<ItemDeEstoqueBO>().Add(new ItemDeEstoqueBO { Id = Adubo, Nome = "ADUBO", IdTipo = 1, IdContaContabil = ContaInsumos });
                db.Tabela<ItemDeEstoqueBO>().Add(new ItemDeEstoqueBO { Id = Diesel, Nome = "DIESEL", IdTipo = 1, IdContaContabil = ContaDiesel });
                db.Tabela<ParametroDeSistemaBO>().Add(new ParametroDeSistemaBO { Id = 1, Nome = "QUANTIDADE_DE_APROVACOES_PARA_OS", Valor = "2" });
                r.SubmitChanges();
                return 0;
            });
            Entrada(Deposito, Herbicida, 1000, 20000);
            Entrada(Deposito, Adubo, 5000, 15000);
            Entrada(Posto, Diesel, 2000, 12000);
        }

        public void Dispose()
        {
            banco.Dispose();
        }

        private string Sessao
        {
            get { return banco.Sessao.SessionId; }
        }

        private static Stream Json(object corpo)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(corpo)));
        }

        private static void Sucesso(ApiResponseMDTO resposta)
        {
            Assert.True(resposta.IsSucesso, resposta.Mensagem);
        }

        private static void Recusa(ApiResponseMDTO resposta, string mensagem)
        {
            Assert.False(resposta.IsSucesso);
            Assert.Contains(mensagem, resposta.Mensagem);
        }

        private void Entrada(int local, int item, decimal quantidade, decimal valor)
        {
            banco.Le(r =>
            {
                var ficha = r.FichasDeEstoque.ConsultaFicha(local, item, null, new DateTime(2026, 3, 1));
                ficha.Entrada("Ajuste", 0, new DateTime(2026, 3, 1), quantidade, valor);
                ficha.Recalcula();
                r.FichasDeEstoque.SalvaFicha(ficha);
                r.SubmitChanges();
                return 0;
            });
        }

        /// <summary>Saldo em quantidade e valor do item no local depois de todos os movimentos.</summary>
        private (decimal Quantidade, decimal Valor) Saldo(int local, int item)
        {
            var movimentos = Linhas<MovimentoDeEstoqueBO>().Where(m => m.IdLocalDeArmazenagem == local && m.IdItemDeEstoque == item).ToList();
            return (movimentos.Sum(m => m.IsEntrada ? m.Quantidade : -m.Quantidade), movimentos.Sum(m => m.IsEntrada ? m.Valor : -m.Valor));
        }

        private List<T> Linhas<T>()
        {
            return banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<T>().ToList());
        }

        /// <summary>O valor a débito de cada conta do lançamento de um documento, ou nulo sem lançamento.</summary>
        private Dictionary<int, decimal> Debitos(string origem, int idOrigem)
        {
            var lancamento = Linhas<LancamentoContabilBO>().SingleOrDefault(l => l.Origem == origem && l.IdOrigem == idOrigem);
            return lancamento?.Partidas.GroupBy(p => p.IdContaContabil).ToDictionary(g => g.Key, g => g.Sum(p => p.ValorDebito - p.ValorCredito));
        }

        private static AplicacaoDeInsumoIncluida Aplicacao(Guid uid, int item, decimal quantidade, DateTime data)
        {
            return new AplicacaoDeInsumoIncluida { UidAplicacao = uid, IdLavoura = Lavoura, IdLocalDeArmazenagem = Deposito, Data = data, IdItemDeEstoque = item, Area = 100, Dose = quantidade / 100, QuantidadeTotal = quantidade };
        }

        private static AplicacaoDeInsumoAlterada Alteracao(Guid uid, int item, decimal quantidade, DateTime data)
        {
            return JsonConvert.DeserializeObject<AplicacaoDeInsumoAlterada>(JsonConvert.SerializeObject(Aplicacao(uid, item, quantidade, data)));
        }

        /// <summary>Uma ordem aberta com 200 de herbicida e 1000 de adubo previstos, gravada pelo usuário do banco.</summary>
        private int Ordem(int? idOrdemDeCompra = null)
        {
            return banco.Le(r =>
            {
                var ordem = new OrdemDeServicoBO { Repositorio = r };
                ordem.Atualiza(new OrdemDeServicoDTO
                {
                    DataDeEmissao = Dia, IdAnoAgricola = 1, IdFazenda = Fazenda, IdOperacaoAgricola = Operacao, IdOrdemDeCompra = idOrdemDeCompra,
                    Lavouras = { new OrdemDeServicoDTO.LavouraDTO { IdLavoura = Lavoura, Area = 100 } },
                    Insumos = { new OrdemDeServicoDTO.InsumoDTO { IdItemDeEstoque = Herbicida, Quantidade = 200 }, new OrdemDeServicoDTO.InsumoDTO { IdItemDeEstoque = Adubo, Quantidade = 1000 } }
                }, banco.Usuario.Id);
                r.OrdensDeServicos.SalvaOrdem(ordem);
                r.SubmitChanges();
                new TransacaoRealizadaService().Salva(Sessao, "ORDENS DE SERVIÇO", "INCLUSÃO", ordem.Id);
                return ordem.Id;
            });
        }

        private OrdemDeServicoBO ConsultaOrdem(int id)
        {
            return banco.Le(r => r.OrdensDeServicos.ConsultaOrdem(id));
        }

        private int Retira(int idOrdem, int item, decimal quantidade, DateTime data)
        {
            var resposta = servico.SalvaRetiradaDeInsumo(Sessao, Json(new RetiradaDeInsumoIncluida { IdOrdem = idOrdem, IdItemDeEstoque = item, IdLocalDeArmazenagem = Deposito, Data = data, Quantidade = quantidade }));
            Sucesso(resposta);
            return int.Parse(resposta.Mensagem);
        }

        private ApiResponseMDTO Devolve(int idOrdem, int item, decimal quantidade, DateTime data)
        {
            return servico.SalvaDevolucaoDeInsumo(Sessao, Json(new DevolucaoDeInsumoIncluida { IdOrdem = idOrdem, IdItemDeEstoque = item, IdLocalDeArmazenagem = Deposito, Data = data, Quantidade = quantidade }));
        }

        [Fact]
        public void VersaoDoServicoEhADoAssembly()
        {
            Assert.Equal(typeof(MobileAPIService).Assembly.GetName().Version.ToString(), servico.ConsultaVersaoDoServico());
        }

        /// <summary>
        /// O login pelo programa iniciado: com a senha certa ou errada, a verificação da licença recusa
        /// antes da consulta do usuário; nenhuma sessão é criada e nenhuma negação é auditada.
        /// </summary>
        [Fact]
        public void LoginEhRecusadoPelaLicencaComSenhaCertaOuErrada()
        {
            var nomeDoBanco = "MOBILE_" + Guid.NewGuid().ToString("N").ToUpper();
            var operador = new UsuarioBO { Nome = "OPERADOR", Senha = CryptografyProvider.asMD5("segredo"), IdPerfil = 1 };
            WorkingUnit.InitWithoutSession(nomeDoBanco);
            try
            {
                var repositorio = new Repositorio();
                repositorio.Usuarios.SalvaUsuario(operador);
                repositorio.SubmitChanges();
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
            Assert.Equal("21232f297a57a5a743894a0e4a801fc3", CryptografyProvider.asMD5("admin"));
            foreach (var senha in new[] { " SEGREDO ", "errada" })
            {
                var resposta = ServidorDeTeste.Posta("MobileAPIService", "Login", new LoginRequestMDTO { DatabaseName = nomeDoBanco.ToLower() + " ", DeviceName = "CEL-1", UserName = " operador", Password = senha });
                Assert.False(resposta.IsSucesso);
                Assert.Contains("Licença", resposta.Mensagem);
                Assert.Null(resposta.Dados);
            }
            Assert.Empty(SessionController.GetMobileSessions(nomeDoBanco, operador.Id));
            WorkingUnit.InitWithoutSession(nomeDoBanco);
            try
            {
                Assert.DoesNotContain(WorkingUnit.GetDb().Banco.Tabela<TransacaoRealizadaBO>(), t => t.Modulo == "LOGIN");
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>A regra de um dispositivo por usuário conta só as sessões abertas por um dispositivo.</summary>
        [Fact]
        public void SessoesMoveisSaoAsDeUmDispositivo()
        {
            Assert.Empty(SessionController.GetMobileSessions(banco.Nome, banco.Usuario.Id));
            var movel = SessionController.CreateSession(banco.Nome, banco.Usuario, new Domain.dto.CredenciaisDeUsuario { NomeDoComputadorCliente = "CEL-1" });
            try
            {
                Assert.Equal("CEL-1", SessionController.GetMobileSessions(banco.Nome, banco.Usuario.Id).Single().NomeDoComputadorCliente);
                Assert.Empty(SessionController.GetMobileSessions("OUTRO", banco.Usuario.Id));
            }
            finally
            {
                SessionController.RemoveSession(movel);
            }
        }

        /// <summary>Download: as aplicações com o seu Uid e as ordens abertas com o saldo a retirar; a encerrada não vem.</summary>
        [Fact]
        public void DownloadTrazAplicacoesEOrdensAbertas()
        {
            var uid = Guid.NewGuid();
            Sucesso(servico.IncluiAplicacaoDeInsumo(Sessao, Json(Aplicacao(uid, Herbicida, 100, Dia))));
            var aberta = Ordem();
            var encerrada = Ordem();
            Retira(aberta, Herbicida, 50, Dia);
            Sucesso(servico.EncerraOrdemDeServico(Sessao, Json(new OrdemDeServicoEncerrada { IdOrdem = encerrada })));

            var aplicacao = servico.ListaAplicacoesDeInsumos(Sessao).Aplicacoes.Single();
            Assert.Equal(uid, aplicacao.UidAplicacao);
            Assert.Equal(100, aplicacao.QuantidadeTotal);
            Assert.Equal("HERBICIDA", aplicacao.Item);
            Assert.Equal(Dia, aplicacao.Data);

            var ordem = servico.ListaOrdensDeServicos(Sessao).Ordens.Single();
            Assert.Equal(aberta, ordem.IdOrdem);
            var herbicida = ordem.Insumos.Single(i => i.IdItemDeEstoque == Herbicida);
            Assert.Equal(50, herbicida.QuantidadeRetirada);
            Assert.Equal(150, herbicida.SaldoARetirar);
            Assert.Equal(1000, ordem.Insumos.Single(i => i.IdItemDeEstoque == Adubo).SaldoARetirar);
        }

        /// <summary>
        /// Duas aplicações numa ficha (saídas ao custo médio, um lançamento da ficha), uma delas levada
        /// a outro dia (nova ficha, lançamentos das duas), a outra alterada no lugar e depois excluída.
        /// </summary>
        [Fact]
        public void AplicacoesDeInsumosBaixamEstoqueEContabilizamAsFichas()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            Sucesso(servico.IncluiAplicacaoDeInsumo(Sessao, Json(Aplicacao(a, Herbicida, 100, Dia))));
            Sucesso(servico.IncluiAplicacaoDeInsumo(Sessao, Json(Aplicacao(b, Adubo, 500, Dia))));
            var ficha = Linhas<FichaDeAplicacaoDeInsumosBO>().Single();
            Assert.Equal(2, ficha.Aplicacoes.Count);
            Assert.Equal((900m, 18000m), Saldo(Deposito, Herbicida));
            Assert.Equal((4500m, 13500m), Saldo(Deposito, Adubo));
            var debitos = Debitos(FichaDeAplicacaoDeInsumosBO.OrigemDoLancamento, ficha.Id);
            Assert.Equal(3500, debitos[ContaLavoura]);
            Assert.Equal(-3500, debitos[ContaInsumos]);

            Sucesso(servico.AlteraAplicacaoDeInsumo(Sessao, Json(Alteracao(a, Herbicida, 120, Dia.AddDays(2)))));
            var fichas = Linhas<FichaDeAplicacaoDeInsumosBO>();
            Assert.Equal(2, fichas.Count);
            var nova = fichas.Single(f => f.Id != ficha.Id);
            Assert.Equal(Dia.AddDays(2), nova.DataDaAplicacao);
            Assert.Equal(a, nova.Aplicacoes.Single().Uid);
            Assert.Equal(b, fichas.Single(f => f.Id == ficha.Id).Aplicacoes.Single().Uid);
            Assert.Equal((880m, 17600m), Saldo(Deposito, Herbicida));
            Assert.Equal(1500, Debitos(FichaDeAplicacaoDeInsumosBO.OrigemDoLancamento, ficha.Id)[ContaLavoura]);
            Assert.Equal(2400, Debitos(FichaDeAplicacaoDeInsumosBO.OrigemDoLancamento, nova.Id)[ContaLavoura]);
            Assert.Contains(Linhas<TransacaoRealizadaBO>(), t => t.Modulo == "FICHAS DE APLICAÇÃO DE INSUMOS" && t.Operacao == "INCLUSÃO" && t.Ids == nova.Id.ToString());

            Sucesso(servico.AlteraAplicacaoDeInsumo(Sessao, Json(Alteracao(b, Adubo, 400, Dia))));
            Assert.Equal((4600m, 13800m), Saldo(Deposito, Adubo));
            Assert.Equal(1200, Debitos(FichaDeAplicacaoDeInsumosBO.OrigemDoLancamento, ficha.Id)[ContaLavoura]);
            Assert.Single(Linhas<LancamentoContabilBO>(), l => l.IdOrigem == ficha.Id && l.Origem == FichaDeAplicacaoDeInsumosBO.OrigemDoLancamento);

            Sucesso(servico.ExcluiAplicacaoDeInsumo(Sessao, Json(new AplicacaoDeInsumoExcluida { UidAplicacao = b })));
            Assert.Equal((5000m, 15000m), Saldo(Deposito, Adubo));
            Assert.Null(Debitos(FichaDeAplicacaoDeInsumosBO.OrigemDoLancamento, ficha.Id));
            Assert.Empty(Linhas<FichaDeAplicacaoDeInsumosBO>().Single(f => f.Id == ficha.Id).Aplicacoes);
        }

        /// <summary>A aplicação trocada de item sai da ficha do item novo e devolve o saldo do item anterior.</summary>
        [Fact]
        public void AplicacaoTrocadaDeItemMudaDeFichaDeEstoque()
        {
            var a = Guid.NewGuid();
            Sucesso(servico.IncluiAplicacaoDeInsumo(Sessao, Json(Aplicacao(a, Herbicida, 100, Dia))));
            Sucesso(servico.AlteraAplicacaoDeInsumo(Sessao, Json(Alteracao(a, Adubo, 300, Dia))));
            Assert.Equal((1000m, 20000m), Saldo(Deposito, Herbicida));
            Assert.Equal((4700m, 14100m), Saldo(Deposito, Adubo));
            Assert.Equal(900, Debitos(FichaDeAplicacaoDeInsumosBO.OrigemDoLancamento, Linhas<FichaDeAplicacaoDeInsumosBO>().Single().Id)[ContaLavoura]);
        }

        /// <summary>Sem saldo a aplicação é recusada e nada fica gravado; a alteração e a exclusão pedem uma aplicação existente.</summary>
        [Fact]
        public void AplicacaoSemSaldoOuInexistenteEhRecusada()
        {
            Recusa(servico.IncluiAplicacaoDeInsumo(Sessao, Json(Aplicacao(Guid.NewGuid(), Herbicida, 1001, Dia))), "Saldo insuficiente");
            Assert.Empty(Linhas<FichaDeAplicacaoDeInsumosBO>());
            Assert.Equal((1000m, 20000m), Saldo(Deposito, Herbicida));
            Recusa(servico.AlteraAplicacaoDeInsumo(Sessao, Json(Alteracao(Guid.NewGuid(), Herbicida, 1, Dia))), "Aplicação não encontrada");
            Recusa(servico.ExcluiAplicacaoDeInsumo(Sessao, Json(new AplicacaoDeInsumoExcluida { UidAplicacao = Guid.NewGuid() })), "Aplicação não encontrada");
        }

        /// <summary>
        /// Com a ficha de estoque bloqueada por outra requisição, a aplicação é recusada, nada fica
        /// gravado e o bloqueio da outra requisição continua de pé.
        /// </summary>
        [Fact]
        public void FichaEmUsoRecusaSemLiberarOBloqueioAlheio()
        {
            var uid = Guid.NewGuid();
            Sucesso(servico.IncluiAplicacaoDeInsumo(Sessao, Json(Aplicacao(uid, Herbicida, 100, Dia))));
            var bloqueio = new FichaDeEstoqueLockControl();
            Assert.True(banco.Le(r => bloqueio.BloqueiaFicha(Deposito, Herbicida)));
            try
            {
                Recusa(servico.IncluiAplicacaoDeInsumo(Sessao, Json(Aplicacao(Guid.NewGuid(), Herbicida, 10, Dia))), "em uso");
                Recusa(servico.ExcluiAplicacaoDeInsumo(Sessao, Json(new AplicacaoDeInsumoExcluida { UidAplicacao = uid })), "em uso");
                Assert.False(banco.Le(r => bloqueio.BloqueiaFicha(Deposito, Herbicida)));
                Assert.Single(Linhas<FichaDeAplicacaoDeInsumosBO>().Single().Aplicacoes);
                Assert.Equal((900m, 18000m), Saldo(Deposito, Herbicida));
            }
            finally
            {
                banco.Le(r => { bloqueio.DesbloqueiaFicha(Deposito, Herbicida); return 0; });
            }
        }

        /// <summary>
        /// Retirada ao custo médio (débito na operação, crédito no estoque) e devolução pelo custo das
        /// retiradas (lançamento inverso); cada uma excluída com o seu lançamento.
        /// </summary>
        [Fact]
        public void RetiradaEDevolucaoNaOrdem()
        {
            var ordem = Ordem();
            var retirada = Retira(ordem, Herbicida, 50, Dia);
            Assert.Equal((950m, 19000m), Saldo(Deposito, Herbicida));
            Assert.Equal(1000, Debitos("MovimentoDeEstoque", retirada)[ContaOperacao]);
            Assert.Equal(-1000, Debitos("MovimentoDeEstoque", retirada)[ContaInsumos]);

            var resposta = Devolve(ordem, Herbicida, 20, Dia.AddDays(1));
            Sucesso(resposta);
            var devolucao = int.Parse(resposta.Mensagem);
            Assert.Equal((970m, 19400m), Saldo(Deposito, Herbicida));
            Assert.Equal(400, Debitos("MovimentoDeEstoque", devolucao)[ContaInsumos]);
            Assert.Equal(-400, Debitos("MovimentoDeEstoque", devolucao)[ContaOperacao]);
            Assert.Equal(30, banco.Le(r => r.OrdensDeServicos.ConsultaOrdem(ordem).Balanco.Itens.Single(i => i.IdItemDeEstoque == Herbicida).QuantidadeRetirada));

            Sucesso(servico.ExcluiDevolucaoDeInsumo(Sessao, Json(new DevolucaoDeInsumoExcluida { IdMovimento = devolucao, IdOrdem = ordem })));
            Sucesso(servico.ExcluiRetiradaDeInsumo(Sessao, Json(new RetiradaDeInsumoExcluida { IdMovimento = retirada, IdOrdem = ordem })));
            Assert.Equal((1000m, 20000m), Saldo(Deposito, Herbicida));
            Assert.DoesNotContain(Linhas<LancamentoContabilBO>(), l => l.Origem == "MovimentoDeEstoque");
            Assert.Equal(2, Linhas<TransacaoRealizadaBO>().Count(t => t.Operacao == "EXCLUSÃO DE MOVIMENTOS" && t.Ids == ordem.ToString()));
        }

        /// <summary>Recusas: devolver mais do que foi retirado, retirar sem saldo ou item fora da ordem, ordem inexistente.</summary>
        [Fact]
        public void RetiradaEDevolucaoForaDasRegrasSaoRecusadas()
        {
            var ordem = Ordem();
            Retira(ordem, Herbicida, 50, Dia);
            Recusa(Devolve(ordem, Herbicida, 51, Dia), "no máximo a retirada");
            Recusa(Devolve(ordem, Adubo, 1, Dia), "no máximo a retirada");
            Recusa(servico.SalvaRetiradaDeInsumo(Sessao, Json(new RetiradaDeInsumoIncluida { IdOrdem = ordem, IdItemDeEstoque = Herbicida, IdLocalDeArmazenagem = Deposito, Data = Dia, Quantidade = 951 })), "Saldo insuficiente");
            Recusa(servico.SalvaRetiradaDeInsumo(Sessao, Json(new RetiradaDeInsumoIncluida { IdOrdem = ordem, IdItemDeEstoque = Diesel, IdLocalDeArmazenagem = Posto, Data = Dia, Quantidade = 1 })), "não está na ordem");
            Recusa(servico.SalvaRetiradaDeInsumo(Sessao, Json(new RetiradaDeInsumoIncluida { IdOrdem = 99, IdItemDeEstoque = Herbicida, IdLocalDeArmazenagem = Deposito, Data = Dia, Quantidade = 1 })), "não encontrada");
            Assert.Equal((950m, 19000m), Saldo(Deposito, Herbicida));
            Assert.Single(Linhas<LancamentoContabilBO>(), l => l.Origem == "MovimentoDeEstoque");
        }

        /// <summary>
        /// Apontamento com combustível: o recusado por falta de saldo não deixa a ficha bloqueada; saída e
        /// lançamento ao custo médio, refeitos sem duplicar na alteração, excluídos com ele.
        /// </summary>
        [Fact]
        public void ApontamentoBaixaOCombustivel()
        {
            var ordem = Ordem();
            var evento = new ApontamentoDeOrdemDeServicoAtualizado
            {
                IdOrdem = ordem, DataEHoraInicio = Dia.AddHours(7), DataEHoraTermino = Dia.AddHours(17), AreaTrabalhada = 100, Horas = 10,
                IdCombustivel = Diesel, IdLocalDeAbastecimento = Posto, QuantidadeDeCombustivel = 2001
            };
            Recusa(servico.SalvaApontamentoDeOrdemDeServico(Sessao, Json(evento)), "Saldo insuficiente");
            evento.QuantidadeDeCombustivel = 100;
            Sucesso(servico.SalvaApontamentoDeOrdemDeServico(Sessao, Json(evento)));
            var id = Linhas<OrdemDeServicoBO.ApontamentoBO>().Single().Id;
            Assert.Equal((1900m, 11400m), Saldo(Posto, Diesel));
            Assert.Equal(600, Debitos(OrdemDeServicoBO.ApontamentoBO.Origem, id)[ContaOperacao]);

            evento.IdApontamento = id;
            evento.QuantidadeDeCombustivel = 80;
            Sucesso(servico.SalvaApontamentoDeOrdemDeServico(Sessao, Json(evento)));
            Assert.Equal((1920m, 11520m), Saldo(Posto, Diesel));
            Assert.Equal(-480, Debitos(OrdemDeServicoBO.ApontamentoBO.Origem, id)[ContaDiesel]);
            Assert.Equal(80, Linhas<OrdemDeServicoBO.ApontamentoBO>().Single().QuantidadeDeCombustivel);

            evento.IdCombustivel = null;
            Recusa(servico.SalvaApontamentoDeOrdemDeServico(Sessao, Json(evento)), "Informe o combustível");
            Assert.Equal((1920m, 11520m), Saldo(Posto, Diesel));

            Sucesso(servico.ExcluiApontamentoDeOrdemDeServico(Sessao, Json(new ApontamentoDeOrdemDeServicoExcluido { IdApontamento = id, IdOrdem = ordem })));
            Assert.Empty(Linhas<OrdemDeServicoBO.ApontamentoBO>());
            Assert.Equal((2000m, 12000m), Saldo(Posto, Diesel));
            Assert.Null(Debitos(OrdemDeServicoBO.ApontamentoBO.Origem, id));
        }

        /// <summary>Encerramento: a terceirizada é recusada; a própria é encerrada uma vez e não aceita mais retiradas.</summary>
        [Fact]
        public void EncerramentoDaOrdem()
        {
            var terceirizada = Ordem(7);
            Recusa(servico.EncerraOrdemDeServico(Sessao, Json(new OrdemDeServicoEncerrada { IdOrdem = terceirizada })), "terceirizadas");
            Assert.Equal("Aberta", ConsultaOrdem(terceirizada).Situacao);

            var ordem = Ordem();
            Sucesso(servico.EncerraOrdemDeServico(Sessao, Json(new OrdemDeServicoEncerrada { IdOrdem = ordem })));
            Assert.Equal("Encerrada", ConsultaOrdem(ordem).Situacao);
            Assert.NotNull(ConsultaOrdem(ordem).DataDeEncerramento);
            Recusa(servico.EncerraOrdemDeServico(Sessao, Json(new OrdemDeServicoEncerrada { IdOrdem = ordem })), "encerrada");
            Recusa(servico.SalvaRetiradaDeInsumo(Sessao, Json(new RetiradaDeInsumoIncluida { IdOrdem = ordem, IdItemDeEstoque = Herbicida, IdLocalDeArmazenagem = Deposito, Data = Dia, Quantidade = 1 })), "encerrada");
            Recusa(servico.EncerraOrdemDeServico(Sessao, Json(new OrdemDeServicoEncerrada { IdOrdem = 99 })), "não encontrada");
        }

        /// <summary>
        /// Aprovação: quem gravou a ordem não a aprova; outro usuário aprova uma vez só; com as
        /// aprovações do parâmetro alcançadas, nenhuma outra é aceita.
        /// </summary>
        [Fact]
        public void AprovacaoDaOrdem()
        {
            var ordem = Ordem();
            Recusa(servico.AprovaOrdemDeServico(Sessao, Json(new OrdemDeServicoAprovada { IdOrdem = ordem })), "uma única vez");

            var sessoes = new[] { "SUPERVISOR", "GERENTE", "DIRETOR" }.Select(nome => banco.Le(r =>
            {
                var usuario = new UsuarioBO { Nome = nome, Senha = "x" };
                r.Usuarios.SalvaUsuario(usuario);
                r.SubmitChanges();
                return SessionController.CreateSession(banco.Nome, usuario, null);
            })).ToList();
            try
            {
                Sucesso(servico.AprovaOrdemDeServico(sessoes[0].SessionId, Json(new OrdemDeServicoAprovada { IdOrdem = ordem })));
                Assert.Equal(1, ConsultaOrdem(ordem).NumeroDeAprovacoes);
                Recusa(servico.AprovaOrdemDeServico(sessoes[0].SessionId, Json(new OrdemDeServicoAprovada { IdOrdem = ordem })), "uma única vez");
                Sucesso(servico.AprovaOrdemDeServico(sessoes[1].SessionId, Json(new OrdemDeServicoAprovada { IdOrdem = ordem })));
                Recusa(servico.AprovaOrdemDeServico(sessoes[2].SessionId, Json(new OrdemDeServicoAprovada { IdOrdem = ordem })), "aprovações necessárias");
                Assert.Equal(2, ConsultaOrdem(ordem).NumeroDeAprovacoes);
                Recusa(servico.AprovaOrdemDeServico(sessoes[2].SessionId, Json(new OrdemDeServicoAprovada { IdOrdem = 99 })), "não encontrada");
            }
            finally
            {
                sessoes.ForEach(SessionController.RemoveSession);
            }
        }

        /// <summary>As rotas de gravação e de download pedem uma sessão válida.</summary>
        [Fact]
        public void SessaoInvalidaEhRecusada()
        {
            Recusa(servico.IncluiAplicacaoDeInsumo("nenhuma", Json(Aplicacao(Guid.NewGuid(), Herbicida, 1, Dia))), "Sessão inválida");
            Recusa(servico.AprovaOrdemDeServico("nenhuma", Json(new OrdemDeServicoAprovada { IdOrdem = 1 })), "Sessão inválida");
        }
    }
}
