/*
 * Exercises the token-authenticated integration service against a test database. The constructor
 * registers a fresh token in the central database, pointing at this instance's database, and seeds
 * it with active and inactive records. Each test then calls the service directly or over HTTP
 * through the hosted test server, and reads the tables back with Linhas. The helpers Nota and
 * Ordem build requests whose totals add up, so a test can change one field and expect exactly one
 * message for it. Every read and seed goes through banco.Le, so assertions only see data that the
 * service has submitted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Administracao;
using Domain.Compras;
using Domain.ContabilidadeGerencial;
using Domain.ControleAgricola;
using Domain.Estoques;
using Domain.Financeiro;
using Domain.Frota;
using Domain.Gerenciais;
using Domain.Imobilizado;
using Domain.Integracao;
using Newtonsoft.Json;
using Stubs;
using VeldeVik.localServices;
using VeldeVik.services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Integração por token: listas, exportações CSV, notas fiscais de fornecedores e ordens de compra,
    /// num banco de teste cujo token fica no banco central.
    /// </summary>
    public class IntegracaoTests : IDisposable
    {
        /// <summary>
        /// Name of the central database that maps tokens to databases. The constructor must set it
        /// on AppDataContext.Parameters before opening the central store, because the service
        /// resolves every token through it.
        /// </summary>
        private const string BancoCentral = "TESTE_CENTRAL_INTEGRACAO";
        /// <summary>
        /// Receita is the supplier that the parameter FORNECEDOR_TRIBUTOS_RETIDOS names, so
        /// retained taxes on a note become payables to it rather than to Fornecedor.
        /// </summary>
        private const int Empresa = 1, Fornecedor = 1, Receita = 9, Local = 1;
        /// <summary>
        /// Saco is seeded with multiple 50 over Kg, so 100 sacks enter stock as 100 × 50 = 5000 kg.
        /// Litro has no base unit, which is what makes it incompatible with a Kg item.
        /// </summary>
        private const int Kg = 1, Saco = 2, Litro = 3, Unidade = 5;
        private const int Adubo = 1, Herbicida = 2, Filtro = 3;
        /// <summary>
        /// Account ids used both in seeding and in assertions on ledger entries: stock debit,
        /// supplier credit and a maintenance account that requires a cost centre.
        /// </summary>
        private const int ContaEstoque = 10, ContaFornecedores = 20, ContaManutencao = 30;

        /// <summary>
        /// One database per test instance, released in Dispose. Every read and write in the tests
        /// goes through its Le method.
        /// </summary>
        private readonly BancoDeTeste banco = new BancoDeTeste();
        private readonly IntegracaoAPIService servico = new IntegracaoAPIService();
        /// <summary>
        /// A new GUID per instance, so each test registers its own token in the shared central
        /// database.
        /// </summary>
        private readonly string token = Guid.NewGuid().ToString();

        public IntegracaoTests()
        {
            // This must run before the central store is opened and before any service call, since
            // both look the central database up by this name.
            AppDataContext.Parameters.BancoDeDadosCentral = BancoCentral;
            // The token row links this instance's token to banco.Nome. The add runs under a lock
            // on the central store object, which other test instances open by the same name.
            var central = BancoDeDadosEmMemoria.Abre(AppDataContext.Parameters.PastaDosBancosDeDados, BancoCentral);
            lock (central)
                central.Tabela<TokenDeAutenticacaoBO>().Add(new TokenDeAutenticacaoBO { Token = token, NomeDoBancoDeDados = banco.Nome });
            // All seed rows are added inside one Le call and submitted together at the end.
            // Inactive rows are seeded on purpose, so the list tests can show which endpoints
            // filter them out.
            banco.Le(r =>
            {
                var db = WorkingUnit.GetDb().Banco;
                db.Tabela<PerfilBO>().Add(new PerfilBO { Id = 1, Nome = "ADMINISTRADOR" });
                // The two users differ only in purchase authority. 20000 covers the 16,600 order
                // and 100 does not, which drives the "Alçada insuficiente!" case. Both use profile
                // 1, the same profile later given to the INTEGRAÇÃO user.
                db.Tabela<UsuarioBO>().Add(new UsuarioBO { Id = 2, Nome = "COMPRADOR", Senha = "c0ffee", IdPerfil = 1, ValorAlcadaCompras = 20000 });
                db.Tabela<UsuarioBO>().Add(new UsuarioBO { Id = 3, Nome = "ESTAGIARIO", Senha = "c0ffee", IdPerfil = 1, ValorAlcadaCompras = 100 });
                // System parameters read by the service. Retentions generate payables to Receita,
                // orders allow up to 12 instalments, and the purchase price may vary by a limit of
                // 0.05. VALIDA_NOTA_CONTRA_ORDEM is left out here and is added later by one test.
                db.Tabela<ParametroDeSistemaBO>().AddRange(new[]
                {
                    new ParametroDeSistemaBO { Id = 1, Nome = "CONTA_CONTABIL_FORNECEDORES", Valor = ContaFornecedores.ToString() },
                    new ParametroDeSistemaBO { Id = 2, Nome = "GERACAO_CONTAS_A_PAGAR_TRIBUTOS_RETIDOS", Valor = "S" },
                    new ParametroDeSistemaBO { Id = 3, Nome = "FORNECEDOR_TRIBUTOS_RETIDOS", Valor = Receita.ToString() },
                    new ParametroDeSistemaBO { Id = 4, Nome = "NUMERO_MAXIMO_DE_PARCELAS", Valor = "12" },
                    new ParametroDeSistemaBO { Id = 5, Nome = "TIPO_DE_APROVACAO_DE_COMPRAS", Valor = "1" },
                    new ParametroDeSistemaBO { Id = 6, Nome = "LIMITE_VARIACAO_PRECOS_DE_COMPRA", Valor = "0.05" }
                });
                db.Tabela<EmpresaBO>().Add(new EmpresaBO { Id = Empresa, Nome = "FAZENDA", RazaoSocial = "FAZENDA LTDA", CnpjCpf = "12.345.678/0001-95" });
                // The inactive company stays in the Empresas list, which the tests expect to
                // return both rows (count 2).
                db.Tabela<EmpresaBO>().Add(new EmpresaBO { Id = 2, Nome = "ANTIGA", Ativa = false });
                db.Tabela<InscricaoEstadualBO>().Add(new InscricaoEstadualBO { Id = 1, IdEmpresa = Empresa, Numero = "901" });
                // The inactive registration (Id 2) is what the refusal test assigns to produce "A
                // inscrição estadual do destinatário não está ativa".
                db.Tabela<InscricaoEstadualBO>().Add(new InscricaoEstadualBO { Id = 2, IdEmpresa = Empresa, Numero = "902", Ativa = false });
                // Only suppliers that are active and flagged IsFornecedor appear in
                // FornecedoresAtivos. The inactive supplier and the client-only row are excluded,
                // leaving AGRO OESTE and RECEITA FEDERAL.
                db.Tabela<ClienteFornecedorBO>().AddRange(new[]
                {
                    new ClienteFornecedorBO { Id = Fornecedor, Nome = "AGRO OESTE", Juridica = true, Cnpj = "23.456.789/0001-10", IsFornecedor = true },
                    new ClienteFornecedorBO { Id = 2, Nome = "INATIVO", Juridica = true, IsFornecedor = true, Ativo = false },
                    new ClienteFornecedorBO { Id = 3, Nome = "CLIENTE", IsCliente = true },
                    new ClienteFornecedorBO { Id = Receita, Nome = "RECEITA FEDERAL", Juridica = true, IsFornecedor = true }
                });
                // TONELADA is inactive and must not appear in UnidadesDeMedidaAtivas. SACO 50
                // converts to Kg with multiple 50.
                db.Tabela<UnidadeDeMedidaBO>().AddRange(new[]
                {
                    new UnidadeDeMedidaBO { Id = Kg, Nome = "QUILO", Abreviatura = "KG" },
                    new UnidadeDeMedidaBO { Id = Saco, Nome = "SACO 50", Abreviatura = "SC50", Multiplo = 50, IdUnidadeBase = Kg },
                    new UnidadeDeMedidaBO { Id = Litro, Nome = "LITRO", Abreviatura = "L" },
                    new UnidadeDeMedidaBO { Id = 4, Nome = "TONELADA", Abreviatura = "TON", Multiplo = 1000, IdUnidadeBase = Kg, IsAtiva = false },
                    new UnidadeDeMedidaBO { Id = Unidade, Nome = "UNIDADE", Abreviatura = "UN" }
                });
                // CORREIA is inactive, so ItensDeEstoqueAtivos returns the other three, ordered by
                // name: ADUBO, FILTRO, HERBICIDA. All active items post to ContaEstoque.
                db.Tabela<ItemDeEstoqueBO>().AddRange(new[]
                {
                    new ItemDeEstoqueBO { Id = Adubo, Nome = "ADUBO", IdTipo = 1, Classe = "Fertilizantes", IdUnidadeDeMedida = Kg, IdContaContabil = ContaEstoque },
                    new ItemDeEstoqueBO { Id = Herbicida, Nome = "HERBICIDA", IdTipo = 1, Classe = "Defensivos Agrícolas", IdUnidadeDeMedida = Litro, IdContaContabil = ContaEstoque },
                    new ItemDeEstoqueBO { Id = Filtro, Nome = "FILTRO", IdTipo = 1, Classe = "Peças", IdUnidadeDeMedida = Unidade, IdContaContabil = ContaEstoque },
                    new ItemDeEstoqueBO { Id = 4, Nome = "CORREIA", IdTipo = 1, Classe = "Peças", Ativo = false }
                });
                db.Tabela<LocalDeArmazenagemBO>().Add(new LocalDeArmazenagemBO { Id = Local, Nome = "DEPÓSITO" });
                // MANUTENÇÃO requires a cost centre, so a debit to it without IdCentroDeCustos is
                // refused. Its short code 30 appears in the ledger CSV line.
                db.Tabela<ContaContabilBO>().AddRange(new[]
                {
                    new ContaContabilBO { Id = ContaEstoque, Classificacao = "1.1.04", Nome = "ESTOQUE" },
                    new ContaContabilBO { Id = ContaFornecedores, Classificacao = "2.1.01", Nome = "FORNECEDORES" },
                    new ContaContabilBO { Id = ContaManutencao, Classificacao = "4.1.02", Nome = "MANUTENÇÃO", CodigoReduzido = 30, ExigeCentroDeCustos = true },
                    new ContaContabilBO { Id = 31, Classificacao = "4.1.09", Nome = "INATIVA", Ativa = false }
                });
                db.Tabela<CentroDeCustoBO>().Add(new CentroDeCustoBO { Id = 1, Nome = "OFICINA" });
                // Unit 2 is a child of unit 1 and unit 3 is inactive, so
                // CentrosDeInvestimentosAtivos lists only Id 1. An order using Id 2 is refused as
                // a child unit.
                db.Tabela<UnidadeDeNegocioBO>().AddRange(new[]
                {
                    new UnidadeDeNegocioBO { Id = 1, Nome = "AGRICULTURA" },
                    new UnidadeDeNegocioBO { Id = 2, Nome = "GRÃOS", IdUnidadeMae = 1 },
                    new UnidadeDeNegocioBO { Id = 3, Nome = "PECUÁRIA", Ativa = false }
                });
                db.Tabela<CulturaBO>().Add(new CulturaBO { Id = 1, Nome = "SOJA" });
                db.Tabela<AnoAgricolaBO>().Add(new AnoAgricolaBO { Id = 1, Nome = "2026/2027", DataInicial = new DateTime(2026, 7, 1), DataFinal = new DateTime(2027, 6, 30) });
                db.Tabela<UnidadeDaFederacaoBO>().Add(new UnidadeDaFederacaoBO { Id = 41, Sigla = "PR", Nome = "PARANÁ" });
                db.Tabela<ItemDeImobilizadoBO>().Add(new ItemDeImobilizadoBO { Id = 1, Nome = "TRATOR", IdEmpresa = Empresa, Ativo = true });
                db.Tabela<RequisicaoDeCompraBO>().Add(new RequisicaoDeCompraBO
                {
                    Id = 1, IdEmpresa = Empresa, IsAprovada = true,
                    Itens = { new RequisicaoDeCompraBO.Item { Id = 1, IdRequisicaoDeCompra = 1, IdItemDeEstoque = Adubo, Quantidade = 12000 }, new RequisicaoDeCompraBO.Item { Id = 2, IdRequisicaoDeCompra = 1, IdItemDeEstoque = Herbicida, Quantidade = 200 } }
                });
                db.Tabela<RequisicaoDeCompraBO>().Add(new RequisicaoDeCompraBO
                {
                    Id = 2, IdEmpresa = Empresa, Itens = { new RequisicaoDeCompraBO.Item { Id = 3, IdRequisicaoDeCompra = 2, IdItemDeEstoque = Herbicida, Quantidade = 50 } }
                });
                // A single submit persists every seed row. The lambda returns 0 only because Le
                // expects a result.
                r.SubmitChanges();
                return 0;
            });
        }

        public void Dispose()
        {
            banco.Dispose();
        }

        /// <summary>
        /// Opens a new Le scope and copies the whole table, so assertions see what service calls
        /// committed and not a cached instance.
        /// </summary>
        private List<T> Linhas<T>()
        {
            return banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<T>().ToList());
        }

        /// <summary>
        /// SalvaNotaFiscalDeEntrada takes its body as a stream. This serialises the DTO with
        /// Json.NET and wraps the UTF-8 bytes, the same as an HTTP body would carry.
        /// </summary>
        private static Stream Corpo(object corpo)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(corpo)));
        }

        /// <summary>GET no serviço hospedado: status e corpo lido na codificação dada.</summary>
        private static (HttpStatusCode status, string corpo) Get(string caminho, Encoding codificacao = null)
        {
            // Builds the URL from the hosted test server's base address and the .svc path. Callers
            // append the route, the token and any route parameters.
            var requisicao = (HttpWebRequest)WebRequest.Create(ServidorDeTeste.EnderecoBase + "IntegracaoAPIService.svc/" + caminho);
            HttpWebResponse resposta;
            try
            {
                resposta = (HttpWebResponse)requisicao.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                resposta = (HttpWebResponse)e.Response;
            }
            // The response is disposed after the body is read. Callers that expect accented text
            // in windows-1252 pass that encoding; everything else defaults to UTF-8.
            using (resposta)
            using (var leitor = new StreamReader(resposta.GetResponseStream(), codificacao ?? Encoding.UTF8))
                return (resposta.StatusCode, leitor.ReadToEnd());
        }

        /// <summary>
        /// Splits on "\n" and trims a trailing "\r", so both line-ending styles work. Empty lines,
        /// such as the one after a final newline, are dropped and do not count as rows.
        /// </summary>
        private static string[] LinhasCsv(string corpo)
        {
            return corpo.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l != "").ToArray();
        }

        // Nota: 100 sacos de 50 kg de adubo ao estoque (a 148 o saco) e um serviço de manutenção com
        // débito em conta e retenção de IRRF.
        private static NotaFiscalDeEntradaIntegracaoRequestDTO Nota(int numero, int? idItemDaOrdem = null)
        {
            // Products total 14800 + 2500 = 17300, which matches both ValorTotalDosProdutos and
            // ValorLiquido. The ICMS is 14800 × 12% = 1776 and the IRRF is 2500 × 1.5% = 37.5. The
            // access key is a 31-digit prefix plus the number padded to 13 digits, giving 44
            // digits and a different key for each number.
            return new NotaFiscalDeEntradaIntegracaoRequestDTO
            {
                IdEmpresa = Empresa, IdInscricaoEstadual = 1, IdFornecedor = Fornecedor, IdAnoAgricola = 1, IdTipoDeEntrada = 1,
                DataDeEmissao = new DateTime(2026, 12, 10), DataDeEntrada = new DateTime(2026, 12, 11), NumeroNotaFiscal = numero, SerieNotaFiscal = "1",
                ChaveDeAcesso = "4126122345678900011055001000000" + numero.ToString("0000000000000"), SiglaDoEstadoDeOrigem = "PR", TipoDeOperacao = "ENTRADA",
                CodigoDocumentoFiscalIcms = "55", ValorTotalDosProdutos = 17300, ValorLiquido = 17300,
                Itens = new List<NotaFiscalDeEntradaIntegracaoRequestDTO.ItemDTO>
                {
                    new NotaFiscalDeEntradaIntegracaoRequestDTO.ItemDTO
                    {
                        // Destino chooses how each item is posted: "Estoque" creates a stock
                        // movement at Local. The second item, a maintenance service, carries its
                        // own debit to ContaManutencao with cost centre 1 and rural property 7.
                        // The order link is set only when idItemDaOrdem is given, and its average
                        // unit price of 148 equals the order's net 14800 / 100 sacks.
                        Destino = "Estoque", IdLocalDeArmazenagem = Local,
                        ProdutoOuServico = Produto(Adubo, "ADUBO SC 50", Saco, 100, 14800, "7891234567895", "AD-50"),
                        OrdemDeCompra = idItemDaOrdem == null ? null : new NotaFiscalDeEntradaIntegracaoRequestDTO.OrdemDeCompraDTO { IdItemDaOrdem = idItemDaOrdem.Value, IdMoeda = 1, IdUnidadeDeMedida = Saco, ValorUnitarioMedio = 148 },
                        Icms = new NotaFiscalDeEntradaIntegracaoRequestDTO.TributoDTO { Cst = "00", ValorBaseDeCalculo = 14800, Aliquota = 12, ValorDoTributo = 1776 }
                    },
                    new NotaFiscalDeEntradaIntegracaoRequestDTO.ItemDTO
                    {
                        Destino = "Manutenção corretiva de ativo fixo",
                        ProdutoOuServico = Produto(null, "REPARO DO MOTOR", Unidade, 1, 2500, null, null),
                        ManutencaoDeImobilizado = new NotaFiscalDeEntradaIntegracaoRequestDTO.ManutencaoDeImobilizadoDTO { IdItemDeImobilizado = 1, LeituraHorimetro = 3520 },
                        Debitos = new List<NotaFiscalDeEntradaIntegracaoRequestDTO.PartidaContabilDTO> { new NotaFiscalDeEntradaIntegracaoRequestDTO.PartidaContabilDTO { IdContaContabil = ContaManutencao, IdCentroDeCustos = 1, IdImovelRural = 7, Valor = 2500 } }
                    }
                },
                Retencoes = new List<NotaFiscalDeEntradaIntegracaoRequestDTO.RetencaoDTO> { new NotaFiscalDeEntradaIntegracaoRequestDTO.RetencaoDTO { NomeDoImposto = "IRRF", ValorDaBaseDeCalculo = 2500, Percentagem = 1.5m, ValorDaRetencao = 37.5m } }
            };
        }

        /// <summary>
        /// Every quantity and value field gets the same figure, so an item has no discount and its
        /// final net value equals Valor. Changing Valor alone therefore changes the amount posted.
        /// </summary>
        private static NotaFiscalDeEntradaIntegracaoRequestDTO.ProdutoOuServicoDTO Produto(int? idItem, string nome, int idUnidade, decimal quantidade, decimal valor, string gtin, string codigoDoFornecedor)
        {
            // A null idItem, as used for the repair service, leaves the line unlinked to any stock
            // item.
            return new NotaFiscalDeEntradaIntegracaoRequestDTO.ProdutoOuServicoDTO
            {
                IdItemDeEstoque = idItem, Discriminacao = nome, IdUnidade = idUnidade, Quantidade = quantidade, QuantidadeLiquida = quantidade,
                Valor = valor, ValorLiquido = valor, ValorFinalLiquido = valor, GTINDoProduto = gtin, CodigoDoProdutoDoFornecedor = codigoDoFornecedor
            };
        }

        /// <summary>
        /// A direct call, without HTTP. The result is an ApiResponseDTO whose Dados&lt;T&gt; yields
        /// the saved id on success, and whose Mensagem holds the errors joined by "\r\n" on
        /// failure.
        /// </summary>
        private ApiResponseDTO SalvaNota(NotaFiscalDeEntradaIntegracaoRequestDTO nota)
        {
            return servico.SalvaNotaFiscalDeEntrada(token, Corpo(nota));
        }

        // Ordem: 100 sacos de adubo a 150 (rateio de desconto 200) e 40 L de herbicida a 45,50
        // (desconto 20), das linhas 1 e 2 da requisição 1; líquido 16.600 em duas parcelas.
        private static OrdemDeCompraIntegracaoRequestDTO Ordem(int idOrdem = 0, string usuario = "COMPRADOR", string senha = "c0ffee")
        {
            // IdOrdem 0 saves a new order; any other value updates that order, and an unknown id
            // is refused. Item net values are 14800 + 1800 = 16600, which the two instalments of
            // 8300 match. The default user COMPRADOR has enough authority to approve it.
            return new OrdemDeCompraIntegracaoRequestDTO
            {
                IdOrdem = idOrdem, Usuario = new OrdemDeCompraIntegracaoRequestDTO.UsuarioDTO { Nome = usuario, Senha = senha },
                Data = "2026-12-01", TipoDeOrdem = "Compra", IdAnoAgricola = 1, IdEmpresa = Empresa, IdInscricaoEstadual = 1, IdFornecedor = Fornecedor,
                IdCultura = 1, IdCentroDeInvestimento = 1, CondicaoDePagamento = "30/60", FormaDePagamento = "Boleto", IsAprovada = true,
                ValorBruto = 16820, ValorDoDesconto = 200, ValorLiquido = 16600,
                Itens = new List<OrdemDeCompraIntegracaoRequestDTO.ItemDTO>
                {
                    ItemDaOrdem(Adubo, Saco, 100, 150, 0, 200, 1, 5000),
                    ItemDaOrdem(Herbicida, Litro, 40, 45.5m, 20, 0, 2, 40)
                },
                Parcelas = new List<OrdemDeCompraIntegracaoRequestDTO.ParcelaDTO>
                {
                    new OrdemDeCompraIntegracaoRequestDTO.ParcelaDTO { NumeroParcela = 1, Valor = 8300, DataVencimento = "2027-01-10" },
                    new OrdemDeCompraIntegracaoRequestDTO.ParcelaDTO { NumeroParcela = 2, Valor = 8300, DataVencimento = "2027-02-10" }
                }
            };
        }

        /// <summary>
        /// Each item draws from one requisition line. idLinha and quantidadeDaLinha become its only
        /// origin, and saving the order writes that quantity back onto the line.
        /// </summary>
        private static OrdemDeCompraIntegracaoRequestDTO.ItemDTO ItemDaOrdem(int idItem, int idUnidade, decimal quantidade, decimal preco, decimal desconto, decimal rateio, int idLinha, decimal quantidadeDaLinha)
        {
            // Example: 100 × 150 = 15000 gross for the fertiliser, minus a 200 share of the order
            // discount, gives 14800 net. 40 × 45.5 = 1820 for the herbicide, minus its own
            // discount of 20, gives 1800 net.
            var bruto = quantidade * preco;
            return new OrdemDeCompraIntegracaoRequestDTO.ItemDTO
            {
                IdItemDeEstoque = idItem, IdUnidadeDeMedida = idUnidade, Quantidade = quantidade, PrecoUnitario = preco, ValorBruto = bruto,
                ValorDoDesconto = desconto, ValorRateioDesconto = rateio, ValorLiquido = bruto - desconto - rateio, Destino = "Estoque",
                Origens = new List<OrdemDeCompraIntegracaoRequestDTO.OrigemDTO> { new OrdemDeCompraIntegracaoRequestDTO.OrigemDTO { IdItemDeRequisicao = idLinha, Quantidade = quantidadeDaLinha } }
            };
        }

        [Fact]
        public void ListasTipadas_TrazemSoOsCadastrosAtivosEORecusamTokenInvalido()
        {
            // The asserted sequences are in name order, and inactive or client-only rows are
            // absent.
            Assert.Equal(new[] { "AGRO OESTE", "RECEITA FEDERAL" }, JsonConvert.DeserializeObject<List<FornecedorIntegracaoDTO>>(Get("FornecedoresAtivos/" + token).corpo).Select(f => f.Nome));
            Assert.Equal(new[] { "ADUBO", "FILTRO", "HERBICIDA" }, JsonConvert.DeserializeObject<List<ItemDeEstoqueIntegracaoDTO>>(Get("ItensDeEstoqueAtivos/" + token).corpo).Select(i => i.Nome));
            Assert.DoesNotContain("TON", JsonConvert.DeserializeObject<List<UnidadeDeMedidaIntegracaoDTO>>(Get("UnidadesDeMedidaAtivas/" + token).corpo).Select(u => u.Abreviatura));
            Assert.Equal(new[] { 1 }, JsonConvert.DeserializeObject<List<CentroDeInvestimentoIntegracaoDTO>>(Get("CentrosDeInvestimentosAtivos/" + token).corpo).Select(c => c.Id));
            Assert.Equal(new[] { "901" }, JsonConvert.DeserializeObject<List<InscricaoEstadualIntegracaoDTO>>(Get("InscricoesEstaduaisAtivas/" + token).corpo).Select(i => i.Numero));
            // Empresas does not filter: the inactive company is counted.
            Assert.Equal(2, JsonConvert.DeserializeObject<List<EmpresaIntegracaoDTO>>(Get("Empresas/" + token).corpo).Count);
            Assert.Equal("SOJA", JsonConvert.DeserializeObject<List<CulturaIntegracaoDTO>>(Get("Culturas/" + token).corpo).Single().Nome);
            Assert.Equal("TRATOR", JsonConvert.DeserializeObject<List<ItemDeImobilizadoIntegracaoDTO>>(Get("ItensDoImobilizado/" + token).corpo).Single().Nome);

            // Over HTTP, an unknown token answers 500 with the message as a JSON string, quotes
            // included. A direct call with a null token returns the same text in Mensagem instead
            // of throwing.
            var recusa = Get("Empresas/token-que-nao-existe");
            Assert.Equal((HttpStatusCode.InternalServerError, "\"Token inválido!\""), recusa);
            Assert.Equal("Token inválido!", servico.ListaPerfisDeUsuarios(null).Mensagem);
        }

        [Fact]
        public void ListasDoPeriodo_FiltramPelasDatasERecusamDataInvalida()
        {
            // Refuelling 1 falls inside the queried range and refuelling 2 falls after it. Only
            // refuelling 1 has a stock movement, so its total value, 900, comes from that
            // movement.
            banco.Le(r =>
            {
                var db = WorkingUnit.GetDb().Banco;
                db.Tabela<AbastecimentoDeCombustivelBO>().Add(new AbastecimentoDeCombustivelBO { Id = 1, DataReferencia = new DateTime(2026, 12, 5), IdItemDeEstoque = Herbicida, IdItemDeImobilizado = 1, Quantidade = 150 });
                db.Tabela<AbastecimentoDeCombustivelBO>().Add(new AbastecimentoDeCombustivelBO { Id = 2, DataReferencia = new DateTime(2026, 12, 20), IdItemDeEstoque = Herbicida, IdItemDeImobilizado = 1, Quantidade = 80 });
                db.Tabela<MovimentoDeEstoqueBO>().Add(new MovimentoDeEstoqueBO { Id = 1, Origem = AbastecimentoDeCombustivelBO.OrigemDoMovimento, IdOrigem = 1, IdItemDeEstoque = Herbicida, Quantidade = 150, Valor = 900 });
                // The corrective maintenance is worth 10 × 250 = 2500. The preventive one falls
                // before the range and must not be listed.
                db.Tabela<ManutencaoDeAtivoFixoBO>().Add(new ManutencaoDeAtivoFixoBO { Id = 1, IdItemDeImobilizado = 1, Data = new DateTime(2026, 12, 10), Tipo = "Corretiva", Itens = { new ManutencaoDeAtivoFixoBO.ItemBO { Quantidade = 10, ValorUnitario = 250 } } });
                db.Tabela<ManutencaoDeAtivoFixoBO>().Add(new ManutencaoDeAtivoFixoBO { Id = 2, IdItemDeImobilizado = 1, Data = new DateTime(2026, 11, 30), Tipo = "Preventiva" });
                r.SubmitChanges();
                return 0;
            });

            // Route dates are compact year-month-day digits with no separators.
            var abastecimentos = JsonConvert.DeserializeObject<List<AbastecimentoDeCombustivelIntegracaoDTO>>(Get($"AbastecimentosDeCombustivel/{token}/20261201/20261210").corpo);
            Assert.Equal((1, 150m, 900m, "TRATOR"), abastecimentos.Select(a => (a.Id, a.Quantidade, a.ValorTotal, a.ItemDeImobilizado)).Single());
            var manutencoes = JsonConvert.DeserializeObject<List<ManutencaoDeImobilizadoIntegracaoDTO>>(Get($"ManutencoesDoImobilizado/{token}/20261201/20261231").corpo);
            Assert.Equal((1, 2500m), manutencoes.Select(m => (m.Id, m.Valor)).Single());

            // A dashed date or an impossible month (13) gives 400 with a quoted message, not 500.
            Assert.Equal((HttpStatusCode.BadRequest, "\"Datas inválidas.\""), Get($"AbastecimentosDeCombustivel/{token}/2026-12-01/20261210"));
            Assert.Equal((HttpStatusCode.BadRequest, "\"Datas inválidas.\""), Get($"ManutencoesDoImobilizado/{token}/20261201/20261332"));
        }

        [Fact]
        public void OrigensPerfisEDespesas_RespondemComOsDadosDoBanco()
        {
            banco.Le(r =>
            {
                WorkingUnit.GetDb().Banco.Tabela<OrigemDeIntegracaoBO>().Add(new OrigemDeIntegracaoBO { Id = 1, Nome = "COMPRAS" });
                r.SubmitChanges();
                return 0;
            });
            // Integration origins are looked up by the session id of the test database, not by
            // token. An unknown session makes the call throw InvalidOperationException instead of
            // returning a message.
            Assert.Equal("COMPRAS", servico.ListaOrigensDeIntegracao(banco.Sessao.SessionId).Dados<List<OrigemDeIntegracaoBO>>().Single().Nome);
            Assert.Throws<InvalidOperationException>(() => servico.ListaOrigensDeIntegracao("sessao-inexistente"));
            Assert.Equal("ADMINISTRADOR", servico.ListaPerfisDeUsuarios(token).Dados<List<PerfilDTO>>().Single().Nome);

            // Saving the note is what creates the expense row: the maintenance debit of 2500 to
            // account 4.1.02, cost centre OFICINA, supplier AGRO OESTE.
            SalvaNota(Nota(1001)).Dados<IdentificadorDTO>();
            var despesa = servico.ListaDespesas(token).Dados<List<DataAccess.DBView.BIDespesaDBView>>().Single();
            Assert.Equal(("REPARO DO MOTOR", "4.1.02", "OFICINA", 2500m, "AGRO OESTE"), (despesa.Produto, despesa.Classificacao, despesa.CentroDeCusto, despesa.Valor, despesa.Fornecedor));
        }

        [Fact]
        public void SalvaNotaFiscalDeEntrada_LancaEstoqueContabilidadeRetencaoEntregaEEquivalencia()
        {
            // The order is saved first so its first item id can be passed to the note, which then
            // records a delivery against it.
            var idOrdem = servico.SalvaOrdemDeCompra(token, Ordem()).IdOrdem;
            var idItemDaOrdem = Linhas<OrdemDeCompraBO>().Single().Itens[0].Id;

            var id = SalvaNota(Nota(1001, idItemDaOrdem)).Dados<IdentificadorDTO>().Id;

            // The first successful note creates a user INTEGRAÇÃO with profile 1, and the stock
            // movement is recorded in that user's name.
            var integracao = Linhas<UsuarioBO>().Single(u => u.Nome == "INTEGRAÇÃO");
            Assert.Equal(1, integracao.IdPerfil);
            // 100 sacos de 50 kg entram como 5.000 kg, pelo valor final do item.
            var movimento = Linhas<MovimentoDeEstoqueBO>().Single();
            Assert.Equal(("NotaFiscalDeFornecedor", id, Adubo, true, 5000m, 14800m, integracao.Id), (movimento.Origem, movimento.IdOrigem, movimento.IdItemDeEstoque, movimento.IsEntrada, movimento.Quantidade, movimento.Valor, movimento.IdUsuario));
            var lancamento = Linhas<LancamentoContabilBO>().Single();
            // Partidas come out in item order, one debit per item, followed by one credit to
            // suppliers of 14800 + 2500 = 17300. The cost centre and rural property of the
            // maintenance debit are kept on the second partida.
            Assert.Equal(new[] { (ContaEstoque, 14800m, 0m), (ContaManutencao, 2500m, 0m), (ContaFornecedores, 0m, 17300m) }, lancamento.Partidas.Select(p => (p.IdContaContabil, p.ValorDebito, p.ValorCredito)));
            Assert.Equal((1, 7), (lancamento.Partidas[1].IdCentroDeCusto, lancamento.Partidas[1].IdImovelRural));
            // A retenção vira título ao fornecedor dos tributos, no dia 20 do mês seguinte à emissão.
            var titulo = Linhas<ContaAPagarBO>().Single();
            Assert.Equal((Receita, 37.5m, new DateTime(2027, 1, 20)), (titulo.IdFornecedor, titulo.Valor, titulo.DataDeVencimento));
            var entrega = Linhas<EntregaDeCompraBO>().Single();
            // The delivery is recorded in the order's unit, 100 sacks, not the 5000 kg of the
            // stock movement.
            Assert.Equal((idOrdem, idItemDaOrdem, 100m), (entrega.IdOrdemDeCompra.Value, entrega.IdItemDeOrdemDeCompra.Value, entrega.Quantidade));
            // The supplier's product code becomes an equivalence pointing at Adubo, and the note's
            // GTIN is written onto the stock item.
            Assert.Equal(("AD-50", Adubo), Linhas<EquivalenciaFornecedorBO>().Select(e => (e.Valor, e.IdEquivalente)).Single());
            Assert.Equal("7891234567895", Linhas<ItemDeEstoqueBO>().Single(i => i.Id == Adubo).GTIN);
            Assert.Contains(Linhas<TransacaoRealizadaBO>(), t => t.Modulo == "NOTAS FISCAIS DE FORNECEDORES" && t.Operacao == "INCLUSÃO" && t.Ids == id.ToString());

            // ContasAPagar lists only the retention payable, with its full balance of 37.5. The
            // only stock movement is of a fertiliser item, so the parts stock list is empty.
            var payables = JsonConvert.DeserializeObject<List<ContaAPagarIntegracaoDTO>>(Get("ContasAPagar/" + token).corpo);
            Assert.Equal(("RECEITA FEDERAL", 37.5m), payables.Select(c => (c.Fornecedor, c.Saldo)).Single());
            Assert.Empty(JsonConvert.DeserializeObject<List<EstoqueDePecaIntegracaoDTO>>(Get("EstoquesDePecas/" + token).corpo));

            // A mesma nota outra vez é recusada pelo número e pela chave, e nada muda.
            var repetida = SalvaNota(Nota(1001));
            // Both duplicate checks report, in this order, joined by "\r\n", and the first note
            // remains the only one.
            Assert.Equal("Já existe uma nota com o mesmo número e série para este fornecedor\r\nJá existe uma nota com a mesma chave de acesso para este fornecedor", repetida.Mensagem);
            Assert.Single(Linhas<NotaFiscalDeCompraBO>());
        }

        [Fact]
        public void SalvaNotaFiscalDeEntrada_RecusaComTodosOsErrosESemGravarNada()
        {
            // Each change breaks one distinct rule. The assertion expects all six messages in one
            // response, in the validator's order, rather than stopping at the first.
            var nota = Nota(1002);
            nota.ChaveDeAcesso = "123";
            nota.IdInscricaoEstadual = 2;
            nota.Itens[0].Icms.ValorDoTributo = 1800;
            nota.Itens[0].ProdutoOuServico.IdUnidade = Litro;
            nota.Itens[1].Destino = "Doação";
            nota.Itens[1].Debitos[0].IdCentroDeCustos = null;
            var resposta = SalvaNota(nota);

            Assert.False(resposta.IsSucesso);
            Assert.Equal(new[]
            {
                "A inscrição estadual do destinatário não está ativa",
                "Chave de acesso com comprimento diferente de 44 dígitos",
                "Unidade de medida do item 1 não é compatível com a unidade do estoque",
                "Valor do ICMS do item 1 inválido",
                "Destino do item 2 inválido: Doação",
                "A partida 1 do item 2 exige centro de custos"
            }, resposta.Mensagem.Split(new[] { "\r\n" }, StringSplitOptions.None));
            // A refused note leaves no note behind and does not create the INTEGRAÇÃO user either.
            Assert.Empty(Linhas<NotaFiscalDeCompraBO>());
            Assert.DoesNotContain(Linhas<UsuarioBO>(), u => u.Nome == "INTEGRAÇÃO");

            // Um saco de 50 kg a 151 passa o preço de 148 da ordem além do limite de variação (0,05).
            servico.SalvaOrdemDeCompra(token, Ordem());
            var idItemDaOrdem = Linhas<OrdemDeCompraBO>().Single().Itens[0].Id;
            var cara = Nota(1003, idItemDaOrdem);
            // ICMS is removed and the totals are raised to 15100 + 2500 = 17600, so the only rule
            // left to fail is the price against the order.
            cara.Itens[0].ProdutoOuServico = Produto(Adubo, "ADUBO", Saco, 100, 15100, null, null);
            cara.Itens[0].Icms = null;
            cara.ValorTotalDosProdutos = cara.ValorLiquido = 17600;
            Assert.Equal("Preço do item 1 não corresponde ao preço da ordem de compra", SalvaNota(cara).Mensagem);
            // Item id 999 has no matching order item.
            var semOrdem = Nota(1004, 999);
            Assert.Equal("Ordem de compra do item 1 não encontrada", SalvaNota(semOrdem).Mensagem);
            // The token check gives the same message on the save path.
            Assert.Equal("Token inválido!", servico.SalvaNotaFiscalDeEntrada("outro", Corpo(nota)).Mensagem);
        }

        [Fact]
        public void SalvaNotaFiscalDeEntrada_RemessaDispensaOTituloEEntregaAlemDaOrdemDesfazTudo()
        {
            // Uma remessa não gera lançamento nem título: a nota ganha a dispensa do contas a pagar.
            var remessa = Nota(2001);
            // Entry type 4 is the remessa case. Removing the maintenance item and the retentions
            // leaves only the stock item, which still enters as 5000 kg.
            remessa.IdTipoDeEntrada = 4;
            remessa.Itens.RemoveAt(1);
            remessa.Retencoes = null;
            var id = SalvaNota(remessa).Dados<IdentificadorDTO>().Id;
            Assert.Empty(Linhas<LancamentoContabilBO>());
            // No ledger entry is posted, and the integration record marks the note as having no
            // payable (IsContasAPagar false).
            Assert.Equal((id, false), Linhas<IntegracaoDeNotaFiscalDeFornecedorBO>().Select(i => (i.IdNotaFiscalDeCompra, i.IsContasAPagar)).Single());
            Assert.Equal(5000m, Linhas<MovimentoDeEstoqueBO>().Single().Quantidade);

            // 120 sacos contra os 100 da ordem: a verificação das quantidades recusa e nada fica gravado.
            servico.SalvaOrdemDeCompra(token, Ordem());
            var idItemDaOrdem = Linhas<OrdemDeCompraBO>().Single().Itens[0].Id;
            var demais = Nota(2002, idItemDaOrdem);
            // 120 sacks at 148 = 17760, and with the repair the total is 17760 + 2500 = 20260.
            // Totals and price are consistent, so only the quantity check against the order's 100
            // sacks fails.
            demais.Itens[0].ProdutoOuServico = Produto(Adubo, "ADUBO", Saco, 120, 17760, null, null);
            demais.Itens[0].Icms = null;
            demais.ValorTotalDosProdutos = demais.ValorLiquido = 20260;
            Assert.Equal("A quantidade entregue de ADUBO excede a da ordem de compra!", SalvaNota(demais).Mensagem);
            // The refused save leaves nothing partial: the remessa is still the only note, and
            // there are no deliveries or payables.
            Assert.Single(Linhas<NotaFiscalDeCompraBO>());
            Assert.Empty(Linhas<EntregaDeCompraBO>());
            Assert.Empty(Linhas<ContaAPagarBO>());
        }

        [Fact]
        public void SalvaNotaFiscalDeEntrada_PesagemSemItensDaOsErrosEPesoLiquidoExatoBasta()
        {
            banco.Le(r =>
            {
                // Net weight 131 − 30 = 101, which the note quantities must match.
                WorkingUnit.GetDb().Banco.Tabela<PesagemBO>().Add(new PesagemBO { Id = 1, PesoBruto = 131, Tara = 30, IdItemDeEstoque = Adubo, IsEncerrada = true });
                r.SubmitChanges();
                return 0;
            });
            var semItens = Nota(3001);
            semItens.IdPesagem = 1;
            semItens.Itens = null;
            // Null Itens gives several messages, so the assertion only checks that this one is
            // among them.
            Assert.Contains("A nota fiscal deve conter ao menos um item", SalvaNota(semItens).Mensagem.Split(new[] { "\r\n" }, StringSplitOptions.None));

            // 100 sacos e 1 serviço tomam os 101 de peso líquido da pesagem, nem mais nem menos.
            var exata = Nota(3002);
            exata.IdPesagem = 1;
            SalvaNota(exata).Dados<IdentificadorDTO>();
        }

        [Fact]
        public void SalvaNotaFiscalDeEntrada_UnidadeAusenteContraOrdemEOrdemObrigatoriaSoNoTipoQueAAceita()
        {
            // Na moeda 1, sem a unidade do item ou com a da ordem inválida, só se dizem os erros das unidades.
            servico.SalvaOrdemDeCompra(token, Ordem());
            var idItemDaOrdem = Linhas<OrdemDeCompraBO>().Single().Itens[0].Id;
            var semUnidade = Nota(4001, idItemDaOrdem);
            // With the item unit missing, only the unit message is returned. The price and
            // quantity checks against the order are not reported.
            semUnidade.Itens[0].ProdutoOuServico.IdUnidade = null;
            Assert.Equal("Id da unidade de medida 1 inválido", SalvaNota(semUnidade).Mensagem);
            var ordemSemUnidade = Nota(4002, idItemDaOrdem);
            // An order unit of 0 is reported as invalid on its own, in the same way.
            ordemSemUnidade.Itens[0].OrdemDeCompra.IdUnidadeDeMedida = 0;
            Assert.Equal("Id da unidade de medida da ordem de compra do item 1 inválido", SalvaNota(ordemSemUnidade).Mensagem);

            // Com VALIDA_NOTA_CONTRA_ORDEM, a compra exige a ordem; a remessa, que não a aceita, não.
            banco.Le(r =>
            {
                // The parameter is added mid-test, so the two earlier saves ran without it.
                WorkingUnit.GetDb().Banco.Tabela<ParametroDeSistemaBO>().Add(new ParametroDeSistemaBO { Id = 7, Nome = "VALIDA_NOTA_CONTRA_ORDEM", Valor = "S" });
                r.SubmitChanges();
                return 0;
            });
            // StartsWith because more messages may follow the first one.
            Assert.StartsWith("Ordem de compra obrigatória não informada para o item 1", SalvaNota(Nota(4003)).Mensagem);
            var remessa = Nota(4004);
            remessa.IdTipoDeEntrada = 4;
            remessa.Itens.RemoveAt(1);
            remessa.Retencoes = null;
            // The remessa has no order and is still accepted while the parameter is on.
            SalvaNota(remessa).Dados<IdentificadorDTO>();
        }

        [Fact]
        public void SalvaOrdemDeCompra_PeloCorpoJsonAprovaAtualizaRequisicoesEAudita()
        {
            string resposta;
            // Posts the order over HTTP as a JSON body with the token in the route, checking that
            // the hosted endpoint binds the body as the direct call does.
            using (var cliente = new WebClient { Encoding = Encoding.UTF8 })
            {
                cliente.Headers[HttpRequestHeader.ContentType] = "application/json";
                resposta = cliente.UploadString(ServidorDeTeste.EnderecoBase + "IntegracaoAPIService.svc/OrdensDeCompras/SalvaOrdem/" + token, JsonConvert.SerializeObject(Ordem()));
            }
            var salva = JsonConvert.DeserializeObject<OrdemDeCompraIntegracaoResponseDTO>(resposta);
            // On failure, the assertion message shows the returned errors.
            Assert.True(salva.IsSucesso, string.Join("; ", salva.Erros ?? new List<string>()));

            var ordem = Linhas<OrdemDeCompraBO>().Single();
            // IsAprovada on the request records the requesting user as approver: Id 2, COMPRADOR.
            Assert.Equal((salva.IdOrdem, true, 2, 16600m, 2), (ordem.Id, ordem.IsAprovada, ordem.IdUsuarioAprovador.Value, ordem.ValorLiquido, ordem.Parcelas.Count));
            Assert.Equal(new[] { ("ADUBO", 100m), ("HERBICIDA", 40m) }, ordem.Itens.Select(i => (i.NomeDoItem, i.Quantidade)));
            // As linhas da requisição tomam as quantidades das origens.
            Assert.Equal(new[] { 5000m, 40m }, Linhas<RequisicaoDeCompraBO>().Single(r => r.Id == 1).Itens.Select(i => i.Quantidade));
            Assert.Contains(Linhas<TransacaoRealizadaBO>(), t => t.Modulo == "ORDENS DE COMPRAS" && t.Operacao == "INCLUSÃO" && t.NomeDoUsuario == "COMPRADOR");

            // A alteração guarda os Ids dos itens; sem origens (lista omitida) não mexe nas requisições.
            var alterada = Ordem(ordem.Id);
            alterada.Titulo = "REVISADA";
            // With Origens null, an update leaves the requisitions alone. Item ids must stay the
            // same across the update.
            alterada.Itens.ForEach(i => i.Origens = null);
            Assert.True(servico.SalvaOrdemDeCompra(token, alterada).IsSucesso);
            var revisada = Linhas<OrdemDeCompraBO>().Single();
            Assert.Equal("REVISADA", revisada.Titulo);
            Assert.Equal(ordem.Itens.Select(i => i.Id), revisada.Itens.Select(i => i.Id));
            Assert.Contains(Linhas<TransacaoRealizadaBO>(), t => t.Modulo == "ORDENS DE COMPRAS" && t.Operacao == "ALTERAÇÃO");
        }

        [Fact]
        public void SalvaOrdemDeCompra_RecusaLoginAlcadaEErrosDeValidacaoSemGravar()
        {
            // A wrong password gives "Acesso negado!" and writes a LOGIN audit row.
            Assert.Equal(new[] { "Acesso negado!" }, servico.SalvaOrdemDeCompra(token, Ordem(senha: "errada")).Erros);
            Assert.Contains(Linhas<TransacaoRealizadaBO>(), t => t.Modulo == "LOGIN" && t.Complemento == "Acesso negado. Nome e/ou senha incorretos!");
            // Uma ordem nova aprovada por quem não tem alçada para o seu valor.
            Assert.Equal(new[] { "Alçada insuficiente!" }, servico.SalvaOrdemDeCompra(token, Ordem(usuario: "ESTAGIARIO")).Erros);

            var errada = Ordem();
            errada.Itens[1].IdUnidadeDeMedida = Kg;
            errada.Itens[1].Origens[0].IdItemDeRequisicao = 3;
            errada.Itens[0].ValorLiquido = 14000;
            errada.Parcelas[1].Valor = 8000;
            errada.Parcelas[1].DataVencimento = "2027-01-01";
            errada.FormaDePagamento = "Escambo";
            errada.IdCentroDeInvestimento = 2;
            var resposta = servico.SalvaOrdemDeCompra(token, errada);
            Assert.False(resposta.IsSucesso);
            Assert.Equal(new[]
            {
                "Centro de investimento não pode ser uma unidade filha!",
                "Forma de pagamento inválida!",
                "Valor líquido do item 1 não confere com o valor bruto e os descontos!",
                "Unidade de medida incompatível para o item 2!",
                "Requisição de compra não aprovada para o item 2",
                "Os vencimentos das parcelas estão fora da ordem cronológica!",
                "O valor total das parcelas difere do valor da ordem!"
            }, resposta.Erros);
            // Nothing is saved and requisition 1 keeps its seeded 12000.
            Assert.Empty(Linhas<OrdemDeCompraBO>());
            Assert.Equal(12000m, Linhas<RequisicaoDeCompraBO>().Single(r => r.Id == 1).Itens[0].Quantidade);

            // A non-zero IdOrdem that matches no order is refused.
            Assert.Equal(new[] { "Ordem de compra não encontrada!" }, servico.SalvaOrdemDeCompra(token, Ordem(77)).Erros);
        }

        [Fact]
        public void ValidadorDaOrdem_SemItensDizQueNaoHaProdutosESemParcelasFalha()
        {
            banco.Le(r =>
            {
                var semItens = Ordem();
                semItens.Itens = null;
                semItens.ValorBruto = semItens.ValorLiquido = semItens.ValorDoDesconto = 0;
                semItens.Parcelas = null;
                // The validator is built with the Le scope value and used without the service.
                var validador = new OrdemDeCompraIntegracaoValidator(r);
                // Null Parcelas throws a plain Exception rather than adding to the error list,
                // even though Itens is also null.
                var erro = Assert.Throws<Exception>(() => validador.ValidaOrdem(semItens));
                Assert.Equal("Parcelas não informadas!", erro.Message);

                semItens.Parcelas = Ordem().Parcelas;
                semItens.Parcelas.ForEach(p => p.Valor = 0);
                // With instalments present but zero-valued, the list reports both the missing
                // products and the missing value of instalment 2.
                var erros = new OrdemDeCompraIntegracaoValidator(r).ValidaOrdem(semItens);
                Assert.Contains("Nenhum produto/serviço informado!", erros);
                Assert.Contains("Valor não informado para a parcela 2!", erros);
                return 0;
            });
        }

        [Fact]
        public void ExportacoesCsv_ParcelasOrcadoRealizadoLancamentosECustosDasLavouras()
        {
            banco.Le(r =>
            {
                var db = WorkingUnit.GetDb().Banco;
                db.Tabela<MoedaBO>().Add(new MoedaBO { Id = 1, Nome = "REAL" });
                // One instalment, linked to payable 5. Its principal 300000 plus interest 25500
                // minus 500 makes the payable's 325000.
                db.Tabela<ContratoDeFinanciamentoBO>().Add(new ContratoDeFinanciamentoBO
                {
                    Id = 1, NumeroDoContrato = "CR-42", IdEmpresa = Empresa, IdFornecedor = Fornecedor, DataDaContratacao = new DateTime(2026, 8, 1), ValorTomado = 300000,
                    Parcelas = { new ContratoDeFinanciamentoBO.Parcela { NumeroParcela = "1/1", DataVencimento = new DateTime(2027, 4, 30), ValorPrincipal = 300000, ValorDosJuros = 25500, ValorOutrosAcrescimosEDescontos = -500, IdContaAPagar = 5 } }
                });
                // The paid amount and payment date of this payable appear in the instalment CSV.
                db.Tabela<ContaAPagarBO>().Add(new ContaAPagarBO { Id = 5, Valor = 325000, ValorPago = 100000, DataDePagamento = new DateTime(2027, 4, 28) });
                // Budget 7 version 2 spans two months, but only month 12 has an allowance, so the
                // month 11 columns are all zero.
                db.Tabela<OrcamentoBO>().Add(new OrcamentoBO
                {
                    Id = 1, Numero = 7, Versao = 2, DataInicial = new DateTime(2026, 11, 1), DataFinal = new DateTime(2026, 12, 31),
                    Verbas = { new OrcamentoBO.Verba { IdContaContabil = ContaManutencao, Mes = new DateTime(2026, 12, 1), Valor = 2000 } }
                });
                db.Tabela<FazendaBO>().Add(new FazendaBO { Id = 1, Nome = "SANTA RITA" });
                // Areas 120 and 80 total 200 ha; the input cost is split between them in that
                // ratio.
                db.Tabela<LavouraBO>().Add(new LavouraBO { Id = 1, Nome = "T01", IdAnoAgricola = 1, Safra = "VERÃO", IdFazenda = 1, IdCultura = 1, Area = 120 });
                db.Tabela<LavouraBO>().Add(new LavouraBO { Id = 2, Nome = "T02", IdAnoAgricola = 1, Safra = "VERÃO", IdFazenda = 1, IdCultura = 1, Area = 80 });
                db.Tabela<OperacaoAgricolaBO>().Add(new OperacaoAgricolaBO { Id = 1, Nome = "ADUBAÇÃO", Etapa = "PLANTIO", IdContaContabil = ContaEstoque });
                // ValorPorHa 10 gives an operation cost of 10 × 120 = 1200 for T01 and 800 for
                // T02. Insumo 7 is the origin id of both stock movements.
                db.Tabela<OrdemDeServicoBO>().Add(new OrdemDeServicoBO
                {
                    Id = 1, IdAnoAgricola = 1, Safra = "VERÃO", IdFazenda = 1, IdCultura = 1, IdOperacaoAgricola = 1, ValorPorHa = 10,
                    Lavouras = { new OrdemDeServicoBO.LavouraDaOrdemBO { IdLavoura = 1, Area = 120 }, new OrdemDeServicoBO.LavouraDaOrdemBO { IdLavoura = 2, Area = 80 } },
                    Insumos = { new OrdemDeServicoBO.InsumoBO { Id = 7, IdItemDeEstoque = Adubo, Quantidade = 2000 } }
                });
                // A withdrawal of 2000 kg worth 5920 and a return of 100 kg worth 296 give a net
                // input cost of 5920 − 296 = 5624.
                db.Tabela<MovimentoDeEstoqueBO>().Add(new MovimentoDeEstoqueBO { Id = 1, Origem = OrdemDeServicoBO.OrigemDasRetiradas, IdOrigem = 7, IdItemDeEstoque = Adubo, Quantidade = 2000, Valor = 5920 });
                db.Tabela<MovimentoDeEstoqueBO>().Add(new MovimentoDeEstoqueBO { Id = 2, Origem = OrdemDeServicoBO.OrigemDasRetiradas, IdOrigem = 7, IdItemDeEstoque = Adubo, IsEntrada = true, Quantidade = 100, Valor = 296 });
                // Venda de 10.000 do T01 (ICMS 1.200, PIS 165) e uma sem lavoura; devolução de 1.000 (ICMS 120); venda cancelada.
                Domain.Vendas.NotaFiscalDeSaidaBO Venda(int id, int tipo, string situacao, params Domain.Vendas.NotaFiscalDeSaidaBO.Item[] itens) =>
                    new Domain.Vendas.NotaFiscalDeSaidaBO { Id = id, TipoDeNotaFiscal = tipo, SituacaoNFe = situacao, Itens = itens.ToList() };
                // The second sale item has no field, and the cancelled sale must be ignored. Type
                // 0 is the return that reduces T01's revenue.
                db.Tabela<Domain.Vendas.NotaFiscalDeSaidaBO>().AddRange(new[]
                {
                    Venda(1, 1, "Autorizada", new Domain.Vendas.NotaFiscalDeSaidaBO.Item { IdLavouraDeOrigem = 1, ValorTotal = 10000, ValorIcms = 1200, ValorPis = 165 }, new Domain.Vendas.NotaFiscalDeSaidaBO.Item { ValorTotal = 3000 }),
                    Venda(2, 0, "Autorizada", new Domain.Vendas.NotaFiscalDeSaidaBO.Item { IdLavouraDeOrigem = 1, ValorTotal = 1000, ValorIcms = 120 }),
                    Venda(3, 1, "Cancelada", new Domain.Vendas.NotaFiscalDeSaidaBO.Item { IdLavouraDeOrigem = 1, ValorTotal = 5000 })
                });
                r.SubmitChanges();
                return 0;
            });
            // The note adds 2500 actually spent on account 30 and one ledger entry with three
            // partidas.
            SalvaNota(Nota(1001)).Dados<IdentificadorDTO>();

            var parcelas = LinhasCsv(Get("ParcelasDeFinanciamentos/" + token).corpo);
            // The header has 39 columns. The asserted fields are the contract number, instalment,
            // payment date, paid amount and payable value.
            Assert.Equal(39, parcelas[0].Split(';').Length);
            var parcela = parcelas[1].Split(';');
            Assert.Equal(("CR-42", "1/1", "28/04/2027", "100000", "325000"), (parcela[24], parcela[25], parcela[3], parcela[32], parcela[35]));

            var orcado = LinhasCsv(Get($"OrcadoRealizado/{token}/7/2").corpo);
            Assert.Equal("Conta;11/2026 Orcado;11/2026 Realizado;11/2026 Diferença;11/2026 %;12/2026 Orcado;12/2026 Realizado;12/2026 Diferença;12/2026 %", orcado[0]);
            // Month 12: budgeted 2000, actual 2500, difference 2000 − 2500 = −500, and 2500 / 2000
            // = 125.00%.
            Assert.Equal("4.1.02 - MANUTENÇÃO;0.00;0.00;0.00;0.00%;2000.00;2500.00;-500.00;125.00%", orcado[1]);
            // An unknown version returns a plain-text message, not a JSON string.
            Assert.Equal("Orçamento não encontrado.", Get($"OrcadoRealizado/{token}/7/3").corpo);

            // These CSV endpoints are read as windows-1252 so accented names compare correctly.
            var latin = Encoding.GetEncoding("windows-1252");
            var lancamentos = LinhasCsv(Get("LancamentosContabeis/" + token, latin).corpo);
            // A header plus the three partidas of the note's entry. The row at index 2 is the
            // maintenance debit.
            Assert.Equal(4, lancamentos.Length);
            Assert.Equal("1;11/12/2026;NF 1001/1 - AGRO OESTE;;1001;NotaFiscalDeFornecedor;1;FAZENDA LTDA;FAZENDA;2026/2027;4.1.02;MANUTENÇÃO;30;;;;OFICINA;;;;;;;2500.0;2500.0;0", lancamentos[2]);
            // The entry falls before the period start, so only the header remains.
            Assert.Single(LinhasCsv(Get($"LancamentosContabeisDoPeriodo/{token}/2026-12-12/2026-12-31", latin).corpo));
            // A date that does not parse gives a plain-text body here.
            Assert.Equal("Datas inválidas.", Get($"LancamentosContabeisDoPeriodo/{token}/xx/2026-12-31").corpo);

            // Retiradas líquidas de 5.624 rateadas pela área: 3.374,40 e 2.249,60.
            var custos = LinhasCsv(Get("CustosAgricolasPorEtapa/" + token, latin).corpo);
            // The first five columns are dropped. 5624 × 120/200 = 3374.40 and 5624 × 80/200 =
            // 2249.60, formatted with a thousands comma.
            Assert.Equal(new[] { "T01;120.00;PLANTIO;ADUBAÇÃO;1.1.04;ESTOQUE;ADUBO;3,374.40", "T02;80.00;PLANTIO;ADUBAÇÃO;1.1.04;ESTOQUE;ADUBO;2,249.60" },
                custos.Skip(1).Select(l => string.Join(";", l.Split(';').Skip(5))));
            var balanco = LinhasCsv(Get("BalancosDeLavouras/" + token).corpo)[1].Split(';');
            // For T01: sales 10000 − return 1000 = 9000, deductions 1200 + 165 − 120 = 1245, net
            // revenue 7755. Costs are 3374.4 for inputs and 1200 for the operation, 4574.4 in all.
            // The margins are 7755 − 3374.4 = 4380.6 and 4380.6 − 1200 = 3180.6.
            Assert.Equal(("T01", "3374.4", "1200", "4574.4"), (balanco[5], balanco[14], balanco[15], balanco[16]));
            Assert.Equal(new[] { "9000", "1245", "7755" }, balanco.Skip(11).Take(3));
            Assert.Equal(("4380.6", "3180.6"), (balanco[17], balanco[18]));
            var balancos = servico.ListaBalancosDeLavourasJson(token).Dados<List<DataAccess.DBView.BalancoDeLavouraDBView>>();
            // T02 has no sales, so its net margin is −(2249.6 + 800) = −3049.6.
            Assert.Equal((0m, -3049.6m), (balancos[1].ReceitaBruta, balancos[1].MargemLiquida));
        }
    }
}
