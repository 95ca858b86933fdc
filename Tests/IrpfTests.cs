/*
 * Runs the IRPF API service end to end over a BancoDeTeste database. The constructor seeds the
 * IRPF switch, two IRPF accounts fed by ledger accounts 10 and 20/21, and three rural properties.
 * Each test then books ledger entries through Contabiliza, which saves them and carries them into
 * IRPF entries. Results are read back through the service by posting JSON bodies built by Corpo
 * and reading Dados from the response. Each test runs on its own instance with its own
 * BancoDeTeste, and the EFD tests first add a company and invoices through NotasFiscais.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DataAccess.Context;
using DataTransfer.Command;
using DataTransfer.DTO;
using Domain.Administracao;
using Domain.Compras;
using Domain.ContabilidadeGerencial;
using Domain.IRPF;
using Domain.Vendas;
using Newtonsoft.Json;
using VeldeVik.services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Serviço do IRPF: livro do IRPF, LCDPR e balancete; vinculação a imóvel rural; exportação da EFD ICMS/IPI.
    /// </summary>
    public class IrpfTests : IDisposable
    {
        /// <summary>
        /// Owns the database and the session used by every call in this instance, and is released
        /// in Dispose.
        /// </summary>
        private readonly BancoDeTeste banco = new BancoDeTeste();
        /// <summary>
        /// Called directly as a class; each route takes the session id string and a JSON stream as
        /// its body.
        /// </summary>
        private readonly IrpfAPIService servico = new IrpfAPIService();

        public IrpfTests()
        {
            banco.Le(r =>
            {
                var db = WorkingUnit.GetDb().Banco;
                // IRPF_ATIVADO = S turns on carrying ledger entries into IRPF; the last part of
                // the update test removes it to show that nothing is carried afterwards.
                db.Tabela<ParametroDeSistemaBO>().Add(new ParametroDeSistemaBO { Id = 1, Nome = "IRPF_ATIVADO", Valor = "S" });
                // Ledger account 10 feeds the revenue account: a credit on it shows as an entrada
                // and a debit as a saída, as the assertions below read them.
                db.Tabela<ContaIRPFBO>().Add(new ContaIRPFBO { Id = 1, Codigo = "1.01", Nome = "RECEITAS", IsReceita = true, IdsContasContabeis = { 10 } });
                // Both 20 and 21 feed DESPESAS, so the balancete adds them into one account.
                db.Tabela<ContaIRPFBO>().Add(new ContaIRPFBO { Id = 2, Codigo = "2.01", Nome = "DESPESAS", IdsContasContabeis = { 20, 21 } });
                db.Tabela<ImovelRuralBO>().Add(new ImovelRuralBO { Id = 1, Codigo = "001", Nome = "FAZENDA", IdEmpresa = 1, IsHabilitadoParaLancamentos = true });
                // Property 2 belongs to company 2, but company 1 explores it from 15 March, which
                // puts it in company 1's LCDPR for entries dated on or after that day.
                db.Tabela<ImovelRuralBO>().Add(new ImovelRuralBO
                {
                    Id = 2, Codigo = "002", Nome = "SÍTIO", IdEmpresa = 2, IsHabilitadoParaLancamentos = true,
                    Exploracoes = { new ImovelRuralBO.Exploracao { IdEmpresa = 1, DataInicial = new DateTime(2026, 3, 15) } }
                });
                // Property 3 is not enabled for entries, so linking entries to it is refused.
                db.Tabela<ImovelRuralBO>().Add(new ImovelRuralBO { Id = 3, Codigo = "003", Nome = "CHÁCARA", IdEmpresa = 1 });
                r.SubmitChanges();
                return 0;
            });
        }

        public void Dispose()
        {
            banco.Dispose();
        }

        private string Sessao
        {
            get { return banco.Sessao.SessionId; }
        }

        /// <summary>
        /// Serializes any object, anonymous or null, to UTF-8 JSON in a stream, the body that the
        /// service routes read; in these tests Corpo(null) behaves as no filter.
        /// </summary>
        private static Stream Corpo(object corpo)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(corpo)));
        }

        /// <summary>
        /// Builds a balanced two-line entry with a debit on one ledger account and a credit on the
        /// other for the same value; the document number is 5000 + idOrigem, so 123 gives "5123",
        /// which the LCDPR assertions read back.
        /// </summary>
        private static LancamentoContabilBO Lancamento(string data, int idOrigem, int debito, int credito, decimal valor)
        {
            return new LancamentoContabilBO
            {
                Origem = "Teste", IdOrigem = idOrigem, DataReferencia = DateTime.Parse(data), Historico = "NF " + idOrigem, NumeroDocumento = (5000 + idOrigem).ToString(),
                Partidas =
                {
                    new LancamentoContabilBO.Partida { IdContaContabil = debito, ValorDebito = valor },
                    new LancamentoContabilBO.Partida { IdContaContabil = credito, ValorCredito = valor }
                }
            };
        }

        /// <summary>Grava os lançamentos contábeis e os leva ao IRPF.</summary>
        private List<LancamentoContabilBO> Contabiliza(params LancamentoContabilBO[] lancamentos)
        {
            // Saving and updating IRPF inside the same banco.Le call keeps both steps on one
            // repository r; the returned list holds the same objects, so a test can alter one and
            // book it again.
            return banco.Le(r =>
            {
                r.LancamentosContabeis.Salva(lancamentos.ToList());
                new LancamentoIRPFService(r).AtualizaLancamentoIRPF(lancamentos);
                return lancamentos.ToList();
            });
        }

        /// <summary>Venda de 20.000 em fevereiro; em março venda de 50.000, insumos de 12.500, diesel de 3.200,50 e devolução de 1.000.</summary>
        private void LancamentosDoTrimestre()
        {
            // Only the March entries fall in the tests' period: the February revenue becomes the
            // opening balance of 1.01, and the April expense stays outside every March query.
            Contabiliza(
                Lancamento("2026-02-15", 100, 30, 10, 20000m),
                Lancamento("2026-03-05", 123, 30, 10, 50000m),
                Lancamento("2026-03-10", 456, 20, 40, 12500m),
                Lancamento("2026-03-20", 789, 21, 40, 3200.50m),
                Lancamento("2026-03-25", 130, 10, 30, 1000m),
                Lancamento("2026-04-02", 800, 20, 40, 7000m));
        }

        private List<LancamentoIRPFDTO> Lista(object filtro)
        {
            // Posts the filter, such as a date range, a property or an IRPF account, and returns
            // the listed IRPF entries.
            return servico.ListaLancamentos(Sessao, Corpo(filtro)).Dados<List<LancamentoIRPFDTO>>();
        }

        private ApiResponseDTO Vincula(int idImovel, params int[] ids)
        {
            // Links every given IRPF entry id to one property in a single call.
            return servico.VinculaLancamentosAImovelRural(Sessao, Corpo(new VinculacaoDeImovelRuralCommand { IdImovelRural = idImovel, IdsLancamentos = ids.ToList() }));
        }

        [Fact]
        public void LivroEBalanceteDoIrpfSomamAsPartidasDasContasDoIrpf()
        {
            LancamentosDoTrimestre();

            // The listing comes in date order: 123 (5th), 456 (10th), 789 (20th), 130 (25th).
            var marco = Lista(new { DataInicial = "2026-03-01", DataFinal = "2026-03-31" });
            Assert.Equal(new[] { 123, 456, 789, 130 }, marco.Select(l => l.IdOrigem));
            // The credit on account 10 is read as an entrada of 50,000.
            Assert.Equal(50000m, marco[0].ValorEntrada);
            Assert.Equal("DESPESAS", marco[2].NomeDaConta);
            Assert.Equal(3200.50m, marco[2].ValorSaida);
            // An empty stream applies no filter and returns all six entries, February and April
            // included.
            Assert.Equal(6, servico.ListaLancamentos(Sessao, new MemoryStream()).Dados<List<LancamentoIRPFDTO>>().Count);

            var balancete = servico.ConsultaBalancete(Sessao, Corpo(new { DataInicial = "2026-03-01", DataFinal = "2026-03-31" })).Dados<BalanceteIRPFDTO>();
            var receitas = balancete.Contas.Single(c => c.Codigo == "1.01");
            // 1.01 opens with February's 20,000, takes 50,000 in and 1,000 out for the return, and
            // closes at 20,000 + 50,000 − 1,000 = 69,000.
            Assert.Equal(new[] { 20000m, 50000m, 1000m, 69000m }, new[] { receitas.SaldoAnterior, receitas.Entradas, receitas.Saidas, receitas.SaldoFinal });
            var despesas = balancete.Contas.Single(c => c.Codigo == "2.01");
            // 2.01 adds accounts 20 and 21: 12,500 + 3,200.50 = 15,700.50 out, with no opening
            // balance.
            Assert.Equal(new[] { 0m, 0m, 15700.50m, -15700.50m }, new[] { despesas.SaldoAnterior, despesas.Entradas, despesas.Saidas, despesas.SaldoFinal });
            // The totals cover only the period: entries 50,000, exits 1,000 + 15,700.50 =
            // 16,700.50, result 50,000 − 16,700.50 = 33,299.50, with no opening balance included.
            Assert.Equal(new[] { 50000m, 16700.50m, 33299.50m }, new[] { balancete.TotalDeEntradas, balancete.TotalDeSaidas, balancete.Resultado });
        }

        [Fact]
        public void LcdprTemOsImoveisDaEmpresaEOsExploradosPorElaNaData()
        {
            LancamentosDoTrimestre();
            // In date order, ids[0..3] are origins 123, 456, 789 and 130.
            var ids = Lista(new { DataInicial = "2026-03-01", DataFinal = "2026-03-31" }).Select(l => l.Id).ToList();
            Assert.True(Vincula(1, ids[0], ids[1]).IsSucesso);
            Assert.True(Vincula(2, ids[2], ids[3]).IsSucesso);
            // Moves origin 130 to the 14th, one day before company 1 starts exploring property 2,
            // so it drops out of company 1's LCDPR but stays in company 2's.
            banco.Le(r => r.LancamentosIRPF.Lista(new[] { ids[3] }).Single().DataReferencia = new DateTime(2026, 3, 14));

            var lcdpr = servico.ListaLCDPRLayoutAlterData(Sessao, Corpo(new { IdEmpresa = 1, DataInicial = "2026-03-01", DataFinal = "2026-03-31" })).Dados<LCDPRDTO>();

            // Company 1 gets its own property 001 for 123 and 456, and property 002 only for 789,
            // which is dated after exploration starts.
            Assert.Equal(new[] { "001", "001", "002" }, lcdpr.Linhas.Select(l => l.CodigoDoImovel));
            // Type 1 is an entrada and type 2 a saída.
            Assert.Equal(new[] { 1, 2, 2 }, lcdpr.Linhas.Select(l => l.TipoDeLancamento));
            Assert.Equal(new[] { "5123", "5456", "5789" }, lcdpr.Linhas.Select(l => l.NumeroDoDocumento));
            // The running balance starts at zero: 50,000, then 50,000 − 12,500 = 37,500, then
            // 37,500 − 3,200.50 = 34,299.50.
            Assert.Equal(new[] { 50000m, 37500m, 34299.50m }, lcdpr.Linhas.Select(l => l.SaldoFinal));
            Assert.Equal(34299.50m, lcdpr.SaldoFinal);
            var outraEmpresa = servico.ListaLCDPRLayoutAlterData(Sessao, Corpo(new { IdEmpresa = 2, DataInicial = "2026-03-01", DataFinal = "2026-03-31" })).Dados<LCDPRDTO>();
            // Company 2 owns property 002, so both of its entries count: −1,000 − 3,200.50 =
            // −4,200.50, and the negative closing balance is marked N.
            Assert.Equal(2, outraEmpresa.Linhas.Count);
            Assert.Equal(-4200.50m, outraEmpresa.SaldoFinal);
            Assert.Equal("N", outraEmpresa.Linhas.Last().NaturezaDoSaldo);
        }

        [Fact]
        public void VinculacaoRecusaImovelNaoHabilitadoOuLancamentoInexistenteSemAlterarNada()
        {
            LancamentosDoTrimestre();
            // All six entries in date order, so ids[0] is February's origin 100.
            var ids = Lista(null).Select(l => l.Id).ToList();

            var naoHabilitado = Vincula(3, ids[0]);
            // Mixes a real id with 999 to show that the whole list is checked before anything
            // changes.
            var inexistente = Vincula(1, ids[0], 999);
            Assert.False(naoHabilitado.IsSucesso);
            Assert.Contains("não está habilitado", naoHabilitado.Mensagem);
            Assert.False(inexistente.IsSucesso);
            Assert.Contains("999", inexistente.Mensagem);
            // Property 77 does not exist.
            Assert.False(Vincula(77, ids[0]).IsSucesso);
            // None of the refused calls linked anything, not even the valid id in the mixed call.
            Assert.All(Lista(null), l => Assert.Null(l.IdImovelRural));

            Assert.True(Vincula(1, ids[0], ids[1]).IsSucesso);
            Assert.Equal(new[] { ids[0], ids[1] }, Lista(new { IdImovelRural = 1 }).Select(l => l.Id));
            // Single holds only if the successful link is the one transaction recorded and the
            // refused calls left no audit row.
            Assert.Equal("LANÇAMENTOS IRPF", banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<TransacaoRealizadaBO>().Single().Modulo));
        }

        [Fact]
        public void AtualizacaoRefazOsLancamentosMantendoOImovelERespeitaAtivacaoEEncerramento()
        {
            // Only one IRPF entry results, because ledger account 30 feeds no IRPF account.
            var lancamento = Contabiliza(Lancamento("2026-03-05", 123, 30, 10, 50000m)).Single();
            var id = Lista(null).Single().Id;
            Assert.True(Vincula(1, id).IsSucesso);

            // Replaces the partidas on the same saved entry with a debit on 20 and a credit on 10
            // for 48,000, and tags the debit line with property 3.
            lancamento.Partidas = Lancamento("2026-03-05", 123, 20, 10, 48000m).Partidas;
            lancamento.Partidas[0].IdImovelRural = 3;
            banco.Le(r =>
            {
                // Booking the changed entry rebuilds its IRPF rows; the following call with null
                // has to complete without throwing.
                new LancamentoIRPFService(r).Contabiliza(lancamento);
                new LancamentoIRPFService(r).Contabiliza(null);
                return 0;
            });
            var refeitos = Lista(null);
            // The debit on 20 becomes a 48,000 saída that carries the partida's property 3; the
            // credit on 10 becomes a 48,000 entrada that keeps property 1, linked before the
            // rebuild.
            Assert.Equal(new[] { 0m, 48000m }, refeitos.Select(l => l.ValorEntrada));
            Assert.Equal(new[] { 48000m, 0m }, refeitos.Select(l => l.ValorSaida));
            Assert.Equal(new int?[] { 3, 1 }, refeitos.Select(l => l.IdImovelRural));

            banco.Le(r =>
            {
                // Closing date of 5 March: the entry of the 1st falls before it and is not
                // carried, while the one of the 6th is.
                WorkingUnit.GetDb().Banco.Tabela<ParametroDeSistemaBO>().Add(new ParametroDeSistemaBO { Id = 2, Nome = "DATA_ENCERRAMENTO_IRPF", Valor = "2026-03-05" });
                return 0;
            });
            Contabiliza(Lancamento("2026-03-01", 1, 20, 40, 10m), Lancamento("2026-03-06", 2, 20, 40, 20m));
            // IdOrigem < 100 leaves out origin 123, booked earlier in this test.
            Assert.Equal(new[] { 2 }, Lista(new { IdContaIRPF = 2 }).Where(l => l.Origem == "Teste" && l.IdOrigem < 100).Select(l => l.IdOrigem));

            // With the switch removed, nothing more is carried, so origin 3 never appears.
            banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<ParametroDeSistemaBO>().RemoveAll(p => p.Nome == "IRPF_ATIVADO"));
            Contabiliza(Lancamento("2026-03-07", 3, 20, 40, 30m));
            Assert.DoesNotContain(Lista(null), l => l.IdOrigem == 3);
        }

        /// <summary>
        /// Seeds company 1 with an active PR state registration, one supplier, three purchase
        /// invoices and two sales invoices; the April purchase and the cancelled sale add nothing
        /// to the March totals asserted later.
        /// </summary>
        private void NotasFiscais()
        {
            banco.Le(r =>
            {
                var db = WorkingUnit.GetDb().Banco;
                db.Tabela<EmpresaBO>().Add(new EmpresaBO { Id = 1, Nome = "FAZENDA", RazaoSocial = "AGRO LTDA", CnpjCpf = "12.345.678/0001-95", IsJuridica = true });
                db.Tabela<InscricaoEstadualBO>().Add(new InscricaoEstadualBO
                {
                    Id = 1, IdEmpresa = 1, Numero = "90123",
                    Endereco = new EnderecoBO { Cep = "85800-000", Municipio = new MunicipioBO { CodigoIBGE = "4104808", Estado = new Domain.Financeiro.UnidadeDaFederacaoBO { Sigla = "PR" } } }
                });
                r.ClientesFornecedores.Salva(new ClienteFornecedorBO { Nome = "FORNECEDOR", Juridica = true, Cnpj = "98.765.432/0001-98" });
                // The ICMS base of each purchase item is always the item value.
                NotaFiscalDeCompraBO.Item Item(decimal valor, decimal icms, decimal frete) => new NotaFiscalDeCompraBO.Item
                {
                    Valor = valor, ValorFrete = frete, Icms = new NotaFiscalDeCompraBO.Tributo { ValorBaseDeCalculo = valor, ValorDoTributo = icms }
                };
                // The products total adds the item values, and the net total also adds freight;
                // note 10 gives 12,000 and 12,000 + 500 = 12,500.
                NotaFiscalDeCompraBO Nota(int numero, string modelo, string entrada, params NotaFiscalDeCompraBO.Item[] itens) => new NotaFiscalDeCompraBO
                {
                    IdEmpresa = 1, IdFornecedor = 1, NumeroNotaFiscal = numero, CodigoDocumentoFiscalIcms = modelo, SerieNotaFiscal = "1",
                    DataDeEmissao = DateTime.Parse(entrada), DataDeEntrada = DateTime.Parse(entrada),
                    ValorTotalDosProdutos = itens.Sum(i => i.Valor), ValorLiquido = itens.Sum(i => i.Valor + i.ValorFrete), Itens = itens.ToList()
                };
                r.NotasFiscaisDeCompra.SalvaNota(Nota(10, "55", "2026-03-10", Item(8000m, 960m, 300m), Item(4000m, 480m, 200m)));
                r.NotasFiscaisDeCompra.SalvaNota(Nota(11, "SE", "2026-03-11", Item(900m, 0m, 0m)));
                // Dated in April, outside the exported March period.
                r.NotasFiscaisDeCompra.SalvaNota(Nota(12, "55", "2026-04-01", Item(700m, 84m, 0m)));
                // ICMS = value × rate / 100, with a base only when the rate is above zero; 10,000
                // at 12 gives 1,200, and the 040 item has base 0.
                NotaFiscalDeSaidaBO.Item Venda(string cst, int cfop, decimal aliquota, decimal valor) => new NotaFiscalDeSaidaBO.Item
                {
                    CstIcms = cst, CfopSaida = cfop, AliquotaIcms = aliquota, ValorTotal = valor, ValorLiquido = valor,
                    ValorBcIcms = aliquota > 0 ? valor : 0, ValorIcms = valor * aliquota / 100
                };
                db.Tabela<NotaFiscalDeSaidaBO>().Add(new NotaFiscalDeSaidaBO
                {
                    Id = 1, IdEmpresa = 1, IdCliente = 1, TipoDeNotaFiscal = 1, SituacaoNFe = "Autorizada", SerieNotaFiscal = "1", NumeroNotaFiscal = 501,
                    DataDeEmissao = new DateTime(2026, 3, 20), DataDeSaida = new DateTime(2026, 3, 20),
                    Itens = { Venda("000", 5101, 12, 10000m), Venda("000", 5101, 12, 5000m), Venda("040", 5102, 0, 2000m) }
                });
                // A cancelled note with an emission date but no exit date.
                db.Tabela<NotaFiscalDeSaidaBO>().Add(new NotaFiscalDeSaidaBO
                {
                    Id = 2, IdEmpresa = 1, IdCliente = 1, TipoDeNotaFiscal = 1, SituacaoNFe = "Cancelada", SerieNotaFiscal = "1", NumeroNotaFiscal = 502,
                    DataDeEmissao = new DateTime(2026, 3, 21), Itens = { Venda("000", 5101, 12, 100m) }
                });
                r.SubmitChanges();
                return 0;
            });
        }

        /// <summary>
        /// Exports March for company 1 unless another final date is given.
        /// </summary>
        private ApiResponseDTO Exporta(string dataFinal = "2026-03-31")
        {
            return servico.GeraExportacaoEfdIcmsIpi(Sessao, Corpo(new { IdEmpresa = 1, DataInicial = "2026-03-01", DataFinal = dataFinal }));
        }

        [Fact]
        public void ExportacaoDaEfdGeraOArquivoDoMesComAsNotasDaEmpresaEGuardaAExportacao()
        {
            NotasFiscais();

            var exportacao = Exporta().Dados<ExportacaoEFDDTO>();
            // Records are separated by CRLF, and the final empty piece is dropped.
            var linhas = exportacao.Conteudo.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            // The header has the period in ddMMyyyy, the company CNPJ reduced to digits, then UF,
            // state registration and municipality code; the 0 after 020 turns into 1 on a repeat
            // export.
            Assert.StartsWith("|0000|020|0|01032026|31032026|AGRO LTDA|12345678000195||PR|90123|4104808|", linhas[0]);
            Assert.Contains("|0150|1|FORNECEDOR|01058|98765432000198|", exportacao.Conteudo);
            // Purchase note 10, split on '|' so index 1 is the record name: indicator 0, model 55,
            // number 10, total 12,500 (net with freight), products 12,000, freight 300 + 200 =
            // 500, ICMS base 12,000 and ICMS 960 + 480 = 1,440.
            var c100 = linhas.First(l => l.StartsWith("|C100|")).Split('|');
            Assert.Equal(new[] { "0", "1", "55", "10", "12500,00", "12000,00", "0", "500,00", "12000,00", "1440,00" },
                new[] { c100[2], c100[3], c100[5], c100[8], c100[12], c100[16], c100[17], c100[18], c100[21], c100[22] });
            // Sale 501 totals 10,000 + 5,000 + 2,000 = 17,000.
            Assert.StartsWith("|C100|1|0|1|55|00|1|501||20032026|20032026|17000,00|0|", linhas[9]);
            // Its items are grouped by CST, CFOP and rate: the two 12% items add up to 15,000 with
            // ICMS 1,200 + 600 = 1,800.
            Assert.Equal(new[] { "|C190|000|5101|12,00|15000,00|15000,00|1800,00|0,00|0,00|0,00|0,00||", "|C190|040|5102|0,00|2000,00|0,00|0,00|0,00|0,00|0,00|0,00||" }, linhas.Skip(10).Take(2));
            // The cancelled note 502 keeps a C100 line, with situation 02 and no participant.
            Assert.StartsWith("|C100|1|0||55|02|1|502|", linhas[12]);
            // Debits of 1,800 from sales and credits of 1,440 from purchases leave 1,800 − 1,440 =
            // 360; neither the cancelled note's ICMS nor April's is included.
            Assert.Contains("|E110|1800,00|0,00|0,00|0,00|1440,00|0,00|0,00|0,00|0,00|360,00|0,00|360,00|0,00|0,00|", linhas);
            // The closing records count lines: block C has 7, and 9999 holds the whole file's line
            // count, as checked below.
            Assert.Contains("|C990|7|", linhas);
            Assert.Contains("|9900|9900|" + (linhas.Count(l => l.StartsWith("|9900|"))) + "|", linhas);
            Assert.Equal("|9999|" + linhas.Length + "|", linhas.Last());

            // A second export of the same period is stored as a new record, with 1 in that header
            // field.
            var segunda = Exporta().Dados<ExportacaoEFDDTO>();
            Assert.StartsWith("|0000|020|1|", segunda.Conteudo);
            // Listing by company id "1" returns the newest export first.
            Assert.Equal(new[] { segunda.Id, exportacao.Id }, servico.ListaExportacoesEfdIcmsIpi(Sessao, "1").Dados<List<ExportacaoEFDDTO>>().Select(e => e.Id));

            // Deletion returns the ids it actually removed.
            Assert.Equal(new[] { exportacao.Id }, servico.ExcluiExportacoesEfdIcmsIpi(Sessao, Corpo(new[] { exportacao.Id })).Dados<int[]>());
            Assert.Equal(new[] { segunda.Id }, servico.ListaExportacoesEfdIcmsIpi(Sessao, "1").Dados<List<ExportacaoEFDDTO>>().Select(e => e.Id));
        }

        [Fact]
        public void ExportacaoDaEfdRecusaPeriodoDeMaisDeUmMesEEmpresaSemInscricao()
        {
            NotasFiscais();
            // A range from 1 March to 30 April crosses a month boundary.
            Assert.Equal("O período da EFD deve estar dentro de um mês!", Exporta("2026-04-30").Mensagem);
            banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<InscricaoEstadualBO>().Single().Ativa = false);
            Assert.Equal("A empresa não tem inscrição estadual ativa!", Exporta().Mensagem);
            // Neither refused export was stored.
            Assert.Empty(servico.ListaExportacoesEfdIcmsIpi(Sessao, "1").Dados<List<ExportacaoEFDDTO>>());
        }
    }
}
