/*
 * Tests fleet fuel fillings against the diesel stock card: saving, changing and deleting a
 * filling, with its ledger entry or supplier advance. It also tests two external synchronizations
 * against local substitute servers. Most tests call FrotaAPIService directly with the session id
 * and a JSON stream and read the tables back through banco.Le; the last two use the program's HTTP
 * routes. The constructor seeds the station, diesel, two vehicles, the owner supplier and the
 * advances account. Entrada stocks the card first. Servers run on free ports with files in a
 * per-test folder, and Dispose stops them before dropping the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Administracao;
using Domain.ContabilidadeGerencial;
using Domain.Estoques;
using Domain.Financeiro;
using Domain.Frota;
using Domain.Imobilizado;
using Domain.Nuntec;
using Domain.TortaRix;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs;
using VeldeVik.scheduled;
using VeldeVik.services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Frota: abastecimentos (baixa ao custo médio, lançamento ou adiantamento, exclusão) e as
    /// sincronizações TortaRix e Nuntec contra os servidores substitutos, pela classe do serviço.
    /// </summary>
    public class FrotaTests : IDisposable
    {
        /// <summary>
        /// The station, the fuel and the first vehicle share id 1601 in different tables. The
        /// external records send these ids as their codes, so the codes resolve to the seeded rows.
        /// </summary>
        private const int Posto = 1601, Diesel = 1601, Caminhonete = 1601, Trator = 1602;
        private const int ContaEstoque = 11, ContaConsumo = 31, ContaAdiantamentos = 21, Fornecedor = 1;

        private readonly BancoDeTeste banco = new BancoDeTeste();
        /// <summary>
        /// The service is built in-process, so its methods run without HTTP.
        /// </summary>
        private readonly FrotaAPIService servico = new FrotaAPIService();
        private readonly List<IDisposable> servidores = new List<IDisposable>();
        /// <summary>
        /// A unique folder per test instance keeps the data and confirmation files of different
        /// instances apart.
        /// </summary>
        private readonly string pasta = Path.Combine(Path.GetTempPath(), "veldevik-testes", Guid.NewGuid().ToString("N"));

        public FrotaTests()
        {
            Directory.CreateDirectory(pasta);
            banco.Le(r =>
            {
                var db = WorkingUnit.GetDb().Banco;
                db.Tabela<LocalDeArmazenagemBO>().Add(new LocalDeArmazenagemBO { Id = Posto, Nome = "POSTO", IdEmpresa = 1 });
                db.Tabela<ItemDeEstoqueBO>().Add(new ItemDeEstoqueBO { Id = Diesel, Nome = "DIESEL", IdTipo = 1, IdContaContabil = ContaEstoque });
                db.Tabela<ItemDeImobilizadoBO>().Add(new ItemDeImobilizadoBO { Id = Caminhonete, Nome = "CAMINHONETE" });
                // Only the tractor has an owner, the supplier used by the advance test.
                db.Tabela<ItemDeImobilizadoBO>().Add(new ItemDeImobilizadoBO { Id = Trator, Nome = "TRATOR", IdProprietario = Fornecedor });
                db.Tabela<ClienteFornecedorBO>().Add(new ClienteFornecedorBO { Id = Fornecedor, Nome = "TRANSPORTES ABC" });
                db.Tabela<ContaContabilBO>().Add(new ContaContabilBO { Id = ContaAdiantamentos, Nome = "ADIANTAMENTOS A FORNECEDORES" });
                r.SubmitChanges();
                return 0;
            });
        }

        public void Dispose()
        {
            // The substitute servers are stopped before the database is dropped.
            servidores.ForEach(s => s.Dispose());
            banco.Dispose();
        }

        private string Sessao
        {
            get { return banco.Sessao.SessionId; }
        }

        private static Stream Json(object corpo)
        {
            // Service methods read their body from a stream, so the DTO is serialized to UTF-8
            // JSON.
            return new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(corpo)));
        }

        private void Entrada(DateTime data, decimal quantidade, decimal valor)
        {
            banco.Le(r =>
            {
                // This overload takes the location, the item, a null third argument and the date.
                var ficha = r.FichasDeEstoque.ConsultaFicha(Posto, Diesel, null, data);
                ficha.Entrada("Ajuste", 0, data, quantidade, valor);
                ficha.Recalcula();
                r.FichasDeEstoque.SalvaFicha(ficha);
                r.SubmitChanges();
                return 0;
            });
        }

        /// <summary>
        /// By default the pickup is charged to the consumption account with cost centre 4.
        /// </summary>
        private static AbastecimentoDeCombustivelDTO Abastecimento(DateTime data, decimal quantidade, int veiculo = Caminhonete, int conta = ContaConsumo)
        {
            return new AbastecimentoDeCombustivelDTO
            {
                DataReferencia = data, IdLocalDeArmazenagem = Posto, IdItemDeEstoque = Diesel, IdItemDeImobilizado = veiculo,
                Quantidade = quantidade, IdContaDebito = conta, IdCentroDeCusto = 4
            };
        }

        private AbastecimentoDeCombustivelDTO Salva(AbastecimentoDeCombustivelDTO dto)
        {
            return servico.SalvaAbastecimentoDeCombustivel(Sessao, Json(dto)).Dados<AbastecimentoDeCombustivelDTO>();
        }

        private MovimentoDeEstoqueBO Movimento(int idAbastecimento)
        {
            // Returns null once the filling's movement is gone, which the deletion test asserts.
            return banco.Le(r => r.MovimentosDeEstoque.Consulta(AbastecimentoDeCombustivelBO.OrigemDoMovimento, idAbastecimento));
        }

        private List<T> Linhas<T>()
        {
            return banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<T>().ToList());
        }

        private static int PortaLivre()
        {
            // Port 0 lets the operating system choose a free port. The listener is stopped at once
            // so the substitute server can bind to that port.
            var escuta = new TcpListener(IPAddress.Loopback, 0);
            escuta.Start();
            var porta = ((IPEndPoint)escuta.LocalEndpoint).Port;
            escuta.Stop();
            return porta;
        }

        private string Arquivo(string nome, object conteudo)
        {
            var arquivo = Path.Combine(pasta, nome);
            File.WriteAllText(arquivo, JsonConvert.SerializeObject(conteudo));
            return arquivo;
        }

        private static object Registro(string id, string data, string volume, int veiculo)
        {
            // Builds an object in the shape of an external record. Codes are the ids written as
            // strings, and the volume is a string too.
            return new
            {
                id, data_inicio = data, hora_inicio = "08:00", volume, odometro = "1000",
                posto = new { codigo = Posto.ToString(), nome = "POSTO" },
                combustivel = new { codigo = Diesel.ToString(), descricao = "DIESEL" },
                veiculo = new { codigo = veiculo.ToString(), placa = "ABC1D23" },
                motorista = new { nome = "JOÃO" }
            };
        }

        /// <summary>O servidor TortaRix substituto com três abastecimentos, um de veículo desconhecido, e os parâmetros apontando para ele.</summary>
        private ServidorTortaRix TortaRix(bool ativa = true)
        {
            // The second volume uses a comma as its decimal separator, and the third record refers
            // to vehicle 9999, which does not exist.
            var arquivo = Arquivo("tortarix.json", new
            {
                token = "segredo",
                abastecimentos = new[] { Registro("T1", "10/03/2026", "60.00", Caminhonete), Registro("T2", "10/03/2026", "140,50", Trator), Registro("T3", "11/03/2026", "45", 9999) }
            });
            // The confirmations file collects what the service reports back for each record.
            var servidor = new ServidorTortaRix(PortaLivre(), arquivo, Path.Combine(pasta, "confirmacoes.json"));
            servidor.Inicia();
            servidores.Add(servidor);
            banco.Le(r =>
            {
                // Consumption from synchronized fillings is charged to ContaConsumo with cost
                // centre 5 taken from these parameters.
                r.ParametrosDeIntegracaoTortaRix.SalvaParametros(new ParametrosDeIntegracaoTortaRixBO
                {
                    IsIntegracaoAtiva = ativa, EnderecoDoServidor = servidor.Endereco, Token = "segredo", IdContaContabilConsumo = ContaConsumo, IdCentroDeCustosConsumo = 5
                });
                r.SubmitChanges();
                return 0;
            });
            return servidor;
        }

        [Fact]
        public void SalvaAbastecimentoBaixaOEstoqueAoCustoMedioEContabilizaOConsumo()
        {
            Entrada(new DateTime(2026, 3, 1), 100, 500);
            // The entry of 100 L for 500 averages 5, so 50 L cost 250 and leave 50 L worth 250.
            var a = Salva(Abastecimento(new DateTime(2026, 3, 5), 50));
            Entrada(new DateTime(2026, 3, 6), 100, 800);
            // After the second entry, stock is 150 L worth 1050, an average of 7, so 30 L cost
            // 210.
            var b = Salva(Abastecimento(new DateTime(2026, 3, 7), 30));

            Assert.Equal(250m, a.ValorTotal);
            Assert.Equal(210m, b.ValorTotal);
            Assert.Equal(7m, b.CustoMedio);

            var lancamento = banco.Le(r => r.LancamentosContabeis.Consulta("MovimentoDeEstoque", Movimento(b.Id).Id));
            // The debit carries the filling's cost centre 4, and the stock credit has none.
            Assert.Equal(new[] { (ContaConsumo, (int?)4, 210m, 0m), (ContaEstoque, (int?)null, 0m, 210m) },
                lancamento.Partidas.Select(p => (p.IdContaContabil, p.IdCentroDeCusto, p.ValorDebito, p.ValorCredito)));

            var lista = servico.ListaAbastecimentosDeCombustiveis(Sessao, "2026-03-01", "2026-03-31").Dados<List<AbastecimentoDeCombustivelDTO>>();
            Assert.Equal(new[] { 250m, 210m }, lista.Select(x => x.ValorTotal));
            var consulta = servico.ConsultaAbastecimentoDeCombustivel(Sessao, b.Id.ToString()).Dados<AbastecimentoDeCombustivelDTO>();
            Assert.Equal((30m, Caminhonete, ContaConsumo, 210m), (consulta.Quantidade, consulta.IdItemDeImobilizado, consulta.IdContaDebito, consulta.ValorTotal));
            // Each save logs one INCLUSÃO under the fillings module.
            Assert.Equal(2, Linhas<TransacaoRealizadaBO>().Count(t => t.Modulo == "ABASTECIMENTOS" && t.Operacao == "INCLUSÃO"));
        }

        [Fact]
        public void ExcluiAbastecimentoRemoveMovimentoELancamentoERevalorizaAsSaidasSeguintes()
        {
            Entrada(new DateTime(2026, 3, 1), 100, 500);
            var a = Salva(Abastecimento(new DateTime(2026, 3, 5), 50));
            Entrada(new DateTime(2026, 3, 6), 100, 800);
            var b = Salva(Abastecimento(new DateTime(2026, 3, 7), 30));
            var movimentoDeA = Movimento(a.Id).Id;

            // The body is just the serialized id.
            Assert.True(servico.ExcluiAbastecimentoDeCombustivel(Sessao, Json(a.Id)).IsSucesso);

            Assert.Null(Movimento(a.Id));
            Assert.Null(banco.Le(r => r.LancamentosContabeis.Consulta("MovimentoDeEstoque", movimentoDeA)));
            Assert.Equal(new[] { b.Id }, Linhas<AbastecimentoDeCombustivelBO>().Select(x => x.Id));
            // 200 L por 1.300,00 antes da saída de B: 30 L a 6,50.
            Assert.Equal(195m, Movimento(b.Id).Valor);
            // The balance after B is 200 − 30 = 170 L.
            Assert.Equal(170m, Movimento(b.Id).SaldoQuantidade);

            var outra = servico.ExcluiAbastecimentoDeCombustivel(Sessao, Json(a.Id));
            // A second delete finds no movement and fails with this message.
            Assert.Equal("Movimento de estoque não encontrado!", outra.Mensagem);
        }

        [Fact]
        public void AlteraAbastecimentoTrocaMovimentoELancamentoERecusaIdDesconhecido()
        {
            Entrada(new DateTime(2026, 3, 1), 100, 500);
            var a = Salva(Abastecimento(new DateTime(2026, 3, 5), 50));
            var dto = Abastecimento(new DateTime(2026, 3, 5), 20);
            dto.Id = a.Id;
            // The quantity changes to 20 at an average of 5, which gives 100.
            Assert.Equal(100m, Salva(dto).ValorTotal);

            var movimentos = Linhas<MovimentoDeEstoqueBO>().Where(m => m.Origem == AbastecimentoDeCombustivelBO.OrigemDoMovimento).ToList();
            Assert.Equal(new[] { 20m }, movimentos.Select(m => m.Quantidade));
            // The old movement and entry are replaced, leaving one movement of 20 and one ledger
            // entry pointing to it.
            Assert.Equal(new[] { movimentos[0].Id }, Linhas<LancamentoContabilBO>().Select(l => l.IdOrigem));

            dto.Id = 999;
            Assert.Equal("Abastecimento não encontrado!", servico.SalvaAbastecimentoDeCombustivel(Sessao, Json(dto)).Mensagem);
        }

        [Fact]
        public void AbastecimentoSemSaldoOuInvalidoNaoGravaNada()
        {
            Entrada(new DateTime(2026, 3, 1), 10, 50);
            var semSaldo = servico.SalvaAbastecimentoDeCombustivel(Sessao, Json(Abastecimento(new DateTime(2026, 3, 5), 11)));
            Assert.False(semSaldo.IsSucesso);
            // Only 10 L are in stock, so 11 L is refused.
            Assert.Contains("Saldo insuficiente", semSaldo.Mensagem);

            var semVeiculo = servico.SalvaAbastecimentoDeCombustivel(Sessao, Json(Abastecimento(new DateTime(2026, 3, 5), 5, veiculo: 77)));
            Assert.Equal("Veículo 77 não encontrado!", semVeiculo.Mensagem);

            Assert.Empty(Linhas<AbastecimentoDeCombustivelBO>());
            // Only the movement of the seeded entry remains.
            Assert.Single(Linhas<MovimentoDeEstoqueBO>());

            // A recusa por saldo não deixa a ficha bloqueada.
            Assert.True(servico.SalvaAbastecimentoDeCombustivel(Sessao, Json(Abastecimento(new DateTime(2026, 3, 5), 5))).IsSucesso);
        }

        [Fact]
        public void AbastecimentoNaContaDeAdiantamentosGeraAdiantamentoAoProprietarioDoVeiculo()
        {
            banco.Le(r =>
            {
                // This parameter names the advances account. A filling debited to it becomes an
                // advance to the vehicle's owner.
                WorkingUnit.GetDb().Banco.Tabela<ParametroDeSistemaBO>().Add(new ParametroDeSistemaBO { Id = 1, Nome = "CONTA_CONTABIL_ADIANTAMENTOS_A_FORNECEDORES", Valor = ContaAdiantamentos.ToString() });
                r.SubmitChanges();
                return 0;
            });
            Entrada(new DateTime(2026, 3, 1), 100, 500);
            // 40 L at 5 each is 200.
            var a = Salva(Abastecimento(new DateTime(2026, 3, 5), 40, Trator, ContaAdiantamentos));

            var conta = Assert.Single(Linhas<ContaDeAdiantamentoBO>());
            // The advances account is created for the tractor's owner, with company 1 from the
            // station and the owner's name.
            Assert.Equal((1, (int?)Fornecedor, ContaAdiantamentos, "TRANSPORTES ABC", true), (conta.IdEmpresa, conta.IdTitular, conta.IdContaContabil, conta.Nome, conta.Ativa));
            var adiantamento = Assert.Single(Linhas<AdiantamentoAFornecedorBO>());
            Assert.Equal((conta.Id, (int?)a.Id, 200m), (adiantamento.IdContaDeAdiantamento, adiantamento.IdAbastecimentoDeCombustivel, adiantamento.Valor));
            var lancamento = Assert.Single(Linhas<LancamentoContabilBO>());
            // The only ledger entry belongs to the advance, and the stock movement gets none of
            // its own.
            Assert.Equal(("Adiantamento", adiantamento.Id), (lancamento.Origem, lancamento.IdOrigem));
            Assert.Equal(new[] { (ContaAdiantamentos, 200m, 0m), (ContaEstoque, 0m, 200m) }, lancamento.Partidas.Select(p => (p.IdContaContabil, p.ValorDebito, p.ValorCredito)));
            Assert.Contains(Linhas<TransacaoRealizadaBO>(), t => t.Modulo == "ADIANTAMENTOS" && t.Ids == adiantamento.Id.ToString());

            // A alteração troca o adiantamento e reaproveita a conta.
            var dto = Abastecimento(new DateTime(2026, 3, 5), 10, Trator, ContaAdiantamentos);
            dto.Id = a.Id;
            // 10 L at 5 each gives 50.
            Salva(dto);
            Assert.Single(Linhas<ContaDeAdiantamentoBO>());
            Assert.Equal(new[] { 50m }, Linhas<AdiantamentoAFornecedorBO>().Select(x => x.Valor));
            Assert.Equal(new[] { 50m }, Linhas<LancamentoContabilBO>().Select(l => l.Partidas[0].ValorDebito));

            // A exclusão leva o adiantamento e o seu lançamento.
            Assert.True(servico.ExcluiAbastecimentoDeCombustivel(Sessao, Json(a.Id)).IsSucesso);
            Assert.Empty(Linhas<AdiantamentoAFornecedorBO>());
            Assert.Empty(Linhas<LancamentoContabilBO>());
        }

        [Fact]
        public void SincronizaTortaRixImportaBaixaContabilizaRegistraEConfirmaCadaAbastecimento()
        {
            Entrada(new DateTime(2026, 3, 1), 1000, 6000);
            var servidor = TortaRix();

            // Um token que o servidor recusa faz falhar a execução sem gravar evento.
            servidor.Token = "outro";
            var recusada = servico.SincronizaTortaRix(Sessao, Json(new { }));
            Assert.Equal((false, "Request failed with status code Unauthorized"), (recusada.IsSucesso, recusada.Mensagem));
            Assert.Empty(Linhas<EventoTortaRixBO>());
            servidor.Token = "segredo";

            Assert.True(servico.SincronizaTortaRix(Sessao, Json(new { })).IsSucesso);

            var abastecimentos = Linhas<AbastecimentoDeCombustivelBO>();
            Assert.Equal(new[] { ("TortaRix", "T1", 60m, Caminhonete), ("TortaRix", "T2", 140.5m, Trator) },
                abastecimentos.Select(a => (a.Origem, a.IdExterno, a.Quantidade, a.IdItemDeImobilizado)));
            // At an average of 6: 60 × 6 = 360 and 140.5 × 6 = 843.
            Assert.Equal(new[] { 360m, 843m }, abastecimentos.Select(a => Movimento(a.Id).Valor));
            // Quantity is 1000 − 60 − 140.5 = 799.5 L and value is 6000 − 360 − 843 = 4797.
            Assert.Equal(799.5m, Movimento(abastecimentos[1].Id).SaldoQuantidade);
            Assert.Equal(4797m, Movimento(abastecimentos[1].Id).SaldoValor);
            Assert.All(Linhas<LancamentoContabilBO>(), l => Assert.Equal((ContaConsumo, (int?)5), (l.Partidas[0].IdContaContabil, l.Partidas[0].IdCentroDeCusto)));
            Assert.Equal(2, Linhas<LancamentoContabilBO>().Count);

            var confirmacoes = servidor.Confirmacoes;
            // Every record is confirmed, and the one for the unknown vehicle is confirmed as an
            // error with its reason.
            Assert.Equal(new[] { "T1:SUCESSO", "T2:SUCESSO", "T3:ERRO" }, confirmacoes.Select(c => c["id"] + ":" + c["status"]));
            Assert.Contains("Veículo 9999 não encontrado", (string)confirmacoes[2]["motivo_erro"]);

            // O servidor não devolve de novo os confirmados: a segunda execução não traz nada.
            Assert.True(servico.SincronizaTortaRix(Sessao, Json(new { })).IsSucesso);
            Assert.Equal(2, Linhas<AbastecimentoDeCombustivelBO>().Count);

            var eventos = servico.ListaEventosTortaRix(Sessao, DateTime.Today.ToString("yyyy-MM-dd")).Dados<List<EventoDeIntegracaoDTO>>();
            // The first run read three records, imported two and logged one exception; the second
            // run found nothing.
            Assert.Equal(new[] { (3, 2, 1), (0, 0, 0) }, eventos.Select(e => (e.NumeroDeItens, e.NumeroDeSucessos, e.NumeroDeExcecoes)));
            Assert.Contains("Veículo 9999", eventos[0].Excecoes);
            var evento = servico.ConsultaEventoTortaRix(Sessao, eventos[0].Id.ToString()).Dados<EventoDeIntegracaoDTO>();
            // The event's stored data includes the failing record.
            Assert.Contains("<Id>T3</Id>", evento.Dados);
            Assert.Equal("Sem dados", servico.ConsultaEventoTortaRix(Sessao, eventos[1].Id.ToString()).Dados<EventoDeIntegracaoDTO>().Dados);
            var arvore = servico.ListaArvoreDeEventosTortaRix(Sessao).Dados<ArvoreDeEventosDTO>();
            var dia = arvore.Anos.Single().Meses.Single().Dias.Single();
            // Both events fall on today, and one of them has an exception.
            Assert.Equal((DateTime.Today, 2, 1), (dia.Data, dia.NumeroDeEventos, dia.NumeroDeExcecoes));
        }

        [Fact]
        public void SincronizaTortaRixSemSaldoRegistraAFalhaNaoGravaENaoConfirma()
        {
            // No stock entry is made, so the first filling lacks balance.
            var servidor = TortaRix();

            Assert.True(servico.SincronizaTortaRix(Sessao, Json(new { })).IsSucesso);

            Assert.Empty(Linhas<AbastecimentoDeCombustivelBO>());
            Assert.Empty(Linhas<MovimentoDeEstoqueBO>());
            Assert.Empty(servidor.Confirmacoes);
            var evento = Assert.Single(Linhas<EventoTortaRixBO>());
            // Three records are read but there is one exception and no success. The run stops at
            // the first shortage, writes nothing and confirms nothing.
            Assert.Equal((3, 0, 1), (evento.NumeroDeItens, evento.NumeroDeSucessos, evento.NumeroDeExcecoes));
            Assert.Contains("Saldo insuficiente", evento.Excecoes);
        }

        [Fact]
        public void SincronizaTortaRixQueNaoGravaNaoConfirmaEImportaNaExecucaoSeguinte()
        {
            Entrada(new DateTime(2026, 3, 1), 1000, 6000);
            var servidor = TortaRix();
            // Uma pasta no lugar do arquivo do banco faz falhar a gravação.
            var arquivo = Path.Combine(AppDataContext.Parameters.PastaDosBancosDeDados, banco.Nome + ".json");
            File.Delete(arquivo);
            // A folder in place of the database file makes the save fail.
            Directory.CreateDirectory(arquivo);
            Assert.False(servico.SincronizaTortaRix(Sessao, Json(new { })).IsSucesso);
            Directory.Delete(arquivo);
            Assert.Empty(servidor.Confirmacoes);

            // The failed run confirmed nothing, so this run imports both valid records and
            // confirms all three.
            Assert.True(servico.SincronizaTortaRix(Sessao, Json(new { })).IsSucesso);
            Assert.Equal(new[] { "T1", "T2" }, Linhas<AbastecimentoDeCombustivelBO>().Select(a => a.IdExterno));
            Assert.Equal(3, servidor.Confirmacoes.Count);
        }

        [Fact]
        public void SincronizacaoAgendadaSoRodaComAIntegracaoAtiva()
        {
            Entrada(new DateTime(2026, 3, 1), 1000, 6000);
            var servidor = TortaRix(ativa: false);

            // With true the inactive integration is skipped; with false it runs anyway.
            new SincronizacaoTortaRixService().Sincroniza(banco.Sessao, true);
            Assert.Empty(Linhas<EventoTortaRixBO>());
            Assert.Empty(servidor.Confirmacoes);

            new SincronizacaoTortaRixService().Sincroniza(banco.Sessao, false);
            Assert.Single(Linhas<EventoTortaRixBO>());
            Assert.Equal(3, servidor.Confirmacoes.Count);
        }

        [Fact]
        public void SincronizaNuntecImportaUmaVezCadaAbastecimentoERegistraOsEventos()
        {
            Entrada(new DateTime(2026, 3, 1), 100, 500);
            // N1 is for the tractor and carries an hourmeter reading; N2 refers to vehicle 8888,
            // which does not exist.
            var arquivo = Arquivo("nuntec.json", new
            {
                token = "chave",
                fuelings = new object[]
                {
                    new { id = "N1", start_date = "2026-03-12T06:45:00", volume = 80.0, hourmeter = 2215.0, station = new { code = "1601" }, fuel = new { code = "1601" }, vehicle = new { code = "1602" }, driver = new { name = "PEDRO" } },
                    new { id = "N2", start_date = "2026-03-12T10:20:00", volume = 25.5, odometer = 15410, station = new { code = "1601" }, fuel = new { code = "1601" }, vehicle = new { code = "8888" } }
                }
            });
            var servidor = new ServidorNuntec(PortaLivre(), arquivo);
            servidor.Inicia();
            servidores.Add(servidor);
            banco.Le(r =>
            {
                // These parameters name consumption account 32 and give no cost centre.
                r.ParametrosDeIntegracaoNuntec.SalvaParametros(new ParametrosDeIntegracaoNuntecBO { EnderecoDoServidor = servidor.Endereco, Token = "chave", IdContaContabilConsumo = 32 });
                r.SubmitChanges();
                return 0;
            });

            Assert.True(servico.SincronizaNuntec(Sessao, Json(new { })).IsSucesso);
            // Both runs receive the same records, yet N1 must be stored only once.
            Assert.True(servico.SincronizaNuntec(Sessao, Json(new { })).IsSucesso);

            var abastecimento = Assert.Single(Linhas<AbastecimentoDeCombustivelBO>());
            Assert.Equal(("Nuntec", "N1", 80m, new DateTime(2026, 3, 12, 6, 45, 0), (decimal?)2215m), (abastecimento.Origem, abastecimento.IdExterno, abastecimento.Quantidade, abastecimento.DataReferencia, abastecimento.Horimetro));
            // The average is 500 / 100 = 5, so 80 L cost 400.
            Assert.Equal(400m, Movimento(abastecimento.Id).Valor);
            Assert.Equal(new[] { (32, 400m), (ContaEstoque, 0m) }, Assert.Single(Linhas<LancamentoContabilBO>()).Partidas.Select(p => (p.IdContaContabil, p.ValorDebito)));

            var eventos = servico.ListaEventosNuntec(Sessao, DateTime.Today.ToString("yyyy-MM-dd")).Dados<List<EventoDeIntegracaoDTO>>();
            // Both runs count N1 as a success and N2 as an exception, although only the first run
            // stored N1.
            Assert.Equal(new[] { ("fuelings", 2, 1, 1), ("fuelings", 2, 1, 1) }, eventos.Select(e => (e.Origem, e.NumeroDeItens, e.NumeroDeSucessos, e.NumeroDeExcecoes)));
            Assert.Contains("Veículo 8888 não encontrado", eventos[0].Excecoes);
            // This event's data is JSON and includes the rejected record.
            Assert.Contains("\"N2\"", servico.ConsultaEventoNuntec(Sessao, eventos[0].Id.ToString()).Dados<EventoDeIntegracaoDTO>().Dados);
            Assert.Equal(2, servico.ListaArvoreDeEventosNuntec(Sessao).Dados<ArvoreDeEventosDTO>().Anos.Single().Meses.Single().Dias.Single().NumeroDeEventos);
        }

        [Fact]
        public void AbastecimentosEEventosRespondemPelasRotasDoPrograma()
        {
            const string frota = "FrotaAPIService";
            Entrada(new DateTime(2026, 3, 1), 100, 500);
            var salvo = ServidorDeTeste.Posta(frota, "AbastecimentosDeCombustiveis/SalvaAbastecimento/" + Sessao, Abastecimento(new DateTime(2026, 3, 31, 9, 0, 0), 10)).Dados<AbastecimentoDeCombustivelDTO>();
            Assert.Equal(50m, salvo.ValorTotal);
            // The end of the period carries a time, so the filling at 9:00 on the last day falls
            // inside.
            var periodo = ServidorDeTeste.Le(frota, "AbastecimentosDeCombustiveis/AbastecimentosDoPeriodo/" + Sessao + "/2026-03-01/2026-03-31T23:59:59").Dados<List<AbastecimentoDeCombustivelDTO>>();
            Assert.Equal(new[] { salvo.Id }, periodo.Select(a => a.Id));
            Assert.Equal(10m, ServidorDeTeste.Le(frota, "AbastecimentosDeCombustiveis/Abastecimento/" + Sessao + "/" + salvo.Id).Dados<AbastecimentoDeCombustivelDTO>().Quantidade);
            Assert.True(ServidorDeTeste.Posta(frota, "AbastecimentosDeCombustiveis/ExcluiAbastecimento/" + Sessao, salvo.Id).IsSucesso);
            Assert.Empty(Linhas<AbastecimentoDeCombustivelBO>());

            // The integration is inactive, yet the manual route still synchronizes.
            TortaRix(ativa: false);
            Assert.True(ServidorDeTeste.Posta(frota, "IntegracaoTortaRix/Sincroniza/" + Sessao, new { }).IsSucesso);
            var evento = Assert.Single(ServidorDeTeste.Le(frota, "IntegracaoTortaRix/EventosDoDia/" + Sessao + "/" + DateTime.Today.ToString("yyyy-MM-dd")).Dados<List<EventoDeIntegracaoDTO>>());
            Assert.Equal(3, ServidorDeTeste.Le(frota, "IntegracaoTortaRix/Evento/" + Sessao + "/" + evento.Id).Dados<EventoDeIntegracaoDTO>().NumeroDeItens);
            Assert.Single(ServidorDeTeste.Le(frota, "IntegracaoTortaRix/ArvoreDeEventos/" + Sessao).Dados<ArvoreDeEventosDTO>().Anos);
        }

        [Fact]
        public void ParametrosDeIntegracaoSaoConsultadosEGravadosPeloPrograma()
        {
            var vazio = ServidorDeTeste.Le("FrotaAPIService", "IntegracaoNuntec/Parametros/" + Sessao).Dados<ParametrosDeIntegracaoNuntecDTO>();
            Assert.Null(vazio.EnderecoDoServidor);

            // The address has surrounding spaces, and it must be read back trimmed.
            var dto = new ParametrosDeIntegracaoNuntecDTO { IsIntegracaoAtiva = true, EnderecoDoServidor = " http://localhost:8517/ ", Token = "t", IdContaContabilConsumo = 31, IdCentroDeCustosConsumo = 2 };
            Assert.True(ServidorDeTeste.Posta("FrotaAPIService", "IntegracaoNuntec/SalvaParametros/" + Sessao, dto).IsSucesso);
            dto.Token = "u";
            Assert.True(ServidorDeTeste.Posta("FrotaAPIService", "IntegracaoNuntec/SalvaParametros/" + Sessao, dto).IsSucesso);
            var lido = ServidorDeTeste.Le("FrotaAPIService", "IntegracaoNuntec/Parametros/" + Sessao).Dados<ParametrosDeIntegracaoNuntecDTO>();
            Assert.Equal((true, "http://localhost:8517/", "u", (int?)31, (int?)2), (lido.IsIntegracaoAtiva, lido.EnderecoDoServidor, lido.Token, lido.IdContaContabilConsumo, lido.IdCentroDeCustosConsumo));
            // The second save updates the single row instead of adding another.
            Assert.Single(Linhas<ParametrosDeIntegracaoNuntecBO>());

            Assert.True(servico.SalvaParametrosDeIntegracaoTortaRix(Sessao, Json(new ParametrosDeIntegracaoTortaRixDTO { EnderecoDoServidor = "http://localhost:8516/" })).IsSucesso);
            Assert.Equal("http://localhost:8516/", servico.ConsultaParametrosDeIntegracaoTortaRix(Sessao).Dados<ParametrosDeIntegracaoTortaRixDTO>().EnderecoDoServidor);
            // Each save logs one transaction: two under the module shown, and the third under the
            // other integration's module name.
            Assert.Equal(new[] { "INTEGRAÇÃO NUNTEC", "INTEGRAÇÃO NUNTEC", "INTEGRAÇÃO BRANELOR SMART" }, Linhas<TransacaoRealizadaBO>().Select(t => t.Modulo));
        }
    }
}
