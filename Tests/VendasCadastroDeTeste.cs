/*
 * Builds an in-memory sales test fixture and wraps calls to VendasAPIService. The constructor
 * seeds everything in one Banco.Le call and submits it: a company, a state registration with an
 * address, two customers, two grain items posted to the stock account, two operation natures that
 * create accounting entries, and opening stock. Tests send JSON bodies with this fixture's
 * session. They unwrap responses with Dados or check refusals with Falha, then read stock balances
 * and accounting entries back through the same Banco. Inside Banco.Le, WorkingUnit.GetDb() gives
 * the database every helper reads and writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Estoques;
using Domain.Financeiro;
using Domain.Vendas;
using Newtonsoft.Json;
using VeldeVik.services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Banco de teste das vendas: empresa, inscrição estadual com endereço, clientes, itens com conta de
    /// estoque, naturezas de operação contabilizáveis e estoque inicial; chama o VendasAPIService.
    /// </summary>
    public class VendasCadastroDeTeste : IDisposable
    {
        /// <summary>
        /// Ids shared by the seed data and the tests. Equal values such as Cliente, Soja, Local and
        /// Venda (all 1) point at different tables, so they do not clash.
        /// </summary>
        public const int Cliente = 1, OutroCliente = 2, Soja = 1, Milho = 2, Local = 1, Venda = 1, Frete = 2;
        /// <summary>
        /// Accounting account ids. Both items post to Estoque. Only the Venda nature has a cost
        /// account (Custo), so the Frete nature has no cost side.
        /// </summary>
        public const int Clientes = 11, Receita = 12, Custo = 13, Estoque = 14, ReceitaDeFretes = 15;
        /// <summary>
        /// Opening stock is dated before DiaDaNota, so the seeded balances already exist when a
        /// note's outflow is recorded.
        /// </summary>
        public static readonly DateTime DiaDoEstoque = new DateTime(2026, 3, 1);
        public static readonly DateTime DiaDaNota = new DateTime(2026, 3, 10);

        public readonly BancoDeTeste Banco = new BancoDeTeste();
        public readonly VendasAPIService Servico = new VendasAPIService();

        public VendasCadastroDeTeste()
        {
            var pr = new UnidadeDaFederacaoBO { Id = 41, Sigla = "PR", Nome = "PARANÁ" };
            Banco.Le(r =>
            {
                var db = WorkingUnit.GetDb().Banco;
                db.Tabela<EmpresaBO>().Add(new EmpresaBO { Id = 1, Nome = "GRANJA", RazaoSocial = "GRANJA BOA VISTA LTDA", CnpjCpf = "11.222.333/0001-81", IsJuridica = true, CodigoRegimeTributario = 3 });
                db.Tabela<InscricaoEstadualBO>().Add(new InscricaoEstadualBO
                {
                    Id = 1, IdEmpresa = 1, Numero = "90.41234-56", IsEmissaoDeNFeHabilitada = true, AmbienteNFe = "Homologação", ModoNFe = "Normal",
                    IsNumeracaoAutomatica = true, IsNumeracaoAutomaticaCTe = true, IsNumeracaoAutomaticaMDFe = true,
                    Endereco = new EnderecoBO { Logradouro = "ESTRADA DA BOA VISTA", Numero = "1000", Bairro = "ZONA RURAL", Cep = "86010-000", Municipio = new MunicipioBO { Id = 4113700, Nome = "LONDRINA", CodigoIBGE = "4113700", Estado = pr } }
                });
                // Each customer's state registration is the fixed prefix plus its id, so Cliente
                // gets "908765431" and OutroCliente gets "908765432".
                foreach (var (id, nome, cnpj) in new[] { (Cliente, "COOPERATIVA VALE VERDE", "22.333.444/0001-55"), (OutroCliente, "CEREALISTA PAULISTA", "33.444.555/0001-66") })
                    db.Tabela<ClienteFornecedorBO>().Add(new ClienteFornecedorBO
                    {
                        Id = id, Nome = nome, Juridica = true, Cnpj = cnpj, InscricaoEstadual = "90876543" + id, IsPossuiInscricaoEstadual = true, Logradouro = "AVENIDA BRASIL", Numero = "1500", Bairro = "CENTRO", Cep = "87013-000",
                        IdMunicipio = 4115200, Municipio = new MunicipioBO { Id = 4115200, Nome = "MARINGÁ", CodigoIBGE = "4115200", Estado = pr }, Pais = new PaisBO { CodigoRFB = "1058", Nome = "BRASIL" }
                    });
                db.Tabela<UnidadeDeMedidaBO>().Add(new UnidadeDeMedidaBO { Id = 1, Nome = "QUILOGRAMA", Abreviatura = "KG" });
                db.Tabela<ItemDeEstoqueBO>().Add(new ItemDeEstoqueBO { Id = Soja, Nome = "SOJA", IdTipo = 1, IdUnidadeDeMedida = 1, IdContaContabil = Estoque, CodigoNcm = "12019000", OrigemMercadoria = "0" });
                db.Tabela<ItemDeEstoqueBO>().Add(new ItemDeEstoqueBO { Id = Milho, Nome = "MILHO", IdTipo = 1, IdUnidadeDeMedida = 1, IdContaContabil = Estoque, CodigoNcm = "10059010", OrigemMercadoria = "0" });
                db.Tabela<NaturezaDeOperacaoBO>().Add(new NaturezaDeOperacaoBO { Id = Venda, Descricao = "VENDA DE PRODUÇÃO", IsContabilizavel = true, IdContaContabilDeDebito = Clientes, IdContaContabilDeCredito = Receita, IdContaContabilDeCusto = Custo });
                db.Tabela<NaturezaDeOperacaoBO>().Add(new NaturezaDeOperacaoBO { Id = Frete, Descricao = "PRESTAÇÃO DE SERVIÇO DE TRANSPORTE", IsContabilizavel = true, IdContaContabilDeDebito = Clientes, IdContaContabilDeCredito = ReceitaDeFretes });
                // Opening stock is 100000 kg of soja worth 180000 (1.80 per kg) and 50000 kg of
                // milho worth 40000 (0.80 per kg).
                foreach (var (item, quantidade, valor) in new[] { (Soja, 100000m, 180000m), (Milho, 50000m, 40000m) })
                {
                    // The card is looked up by location and item as of the stock day, and the
                    // entry is added before the card is saved.
                    var ficha = r.FichasDeEstoque.ConsultaFicha(new FichaDeEstoqueBO.Chave { IdLocalDeArmazenagem = Local, IdItemDeEstoque = item }, DiaDoEstoque);
                    ficha.Entrada("Ajuste", 0, DiaDoEstoque, quantidade, valor);
                    r.FichasDeEstoque.SalvaFicha(ficha);
                }
                // One SubmitChanges persists the table rows and the saved cards together. Without
                // it, nothing seeded in this call would be stored.
                r.SubmitChanges();
                // Le requires a result, so the seeding lambda returns a dummy 0.
                return 0;
            });
        }

        public void Dispose()
        {
            Banco.Dispose();
        }

        /// <summary>
        /// Every service call in the tests passes this session id, tying requests to this fixture's
        /// database.
        /// </summary>
        public string Sessao => Banco.Sessao.SessionId;

        public static Stream Corpo(object corpo)
        {
            // The stream wraps the UTF-8 JSON bytes and starts at position 0, so the service reads
            // the body from its beginning.
            return new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(corpo)));
        }

        public static T Dados<T>(ApiResponseDTO resposta)
        {
            // On failure, the service's message becomes the assertion text before any
            // deserialization is attempted.
            Assert.True(resposta.IsSucesso, resposta.Mensagem);
            return JsonConvert.DeserializeObject<T>(resposta.Dados);
        }

        public static void Falha(ApiResponseDTO resposta, string mensagem)
        {
            // The refusal must carry exactly this message text.
            Assert.False(resposta.IsSucesso);
            Assert.Equal(mensagem, resposta.Mensagem);
        }

        public void Inclui<T>(params T[] linhas)
        {
            // The rows are added and submitted in a single Le call, so later reads see them.
            Banco.Le(r =>
            {
                WorkingUnit.GetDb().Banco.Tabela<T>().AddRange(linhas);
                r.SubmitChanges();
                return 0;
            });
        }

        public List<T> Linhas<T>()
        {
            // Materializes the whole table inside Le, so the list stays usable after the call
            // returns.
            return Banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<T>().ToList());
        }

        /// <summary>Uma nota de venda de soja e milho (saída do local, 2 itens), com uma duplicata.</summary>
        public static NotaFiscalDeSaidaDTO NotaDeVenda(decimal quantidadeDeSoja = 30000, decimal quantidadeDeMilho = 20000)
        {
            // The single installment equals the goods total. With the defaults that is 30000 ×
            // 2.10 = 63000 plus 20000 × 1.05 = 21000, so 84000, due 30 days after the note.
            return new NotaFiscalDeSaidaDTO
            {
                IdEmpresa = 1, IdInscricaoEstadual = 1, IdCliente = Cliente, IdNaturezaDeOperacao = Venda, SerieNotaFiscal = "1",
                DataDeEmissao = DiaDaNota, DataDeSaida = DiaDaNota, TipoDeNotaFiscal = 1, Finalidade = 1, IsConsumidorFinal = 0, IsNotaFiscalFatura = true, ModalidadeFrete = 9,
                Itens = new List<NotaFiscalDeSaidaDTO.ItemDTO>
                {
                    Item(Soja, "SOJA EM GRÃOS", quantidadeDeSoja, 2.10m),
                    Item(Milho, "MILHO EM GRÃOS", quantidadeDeMilho, 1.05m)
                },
                Duplicatas = new List<NotaFiscalDeSaidaDTO.DuplicataDTO> { new NotaFiscalDeSaidaDTO.DuplicataDTO { NumeroParcela = "1", DataVencimento = DiaDaNota.AddDays(30), ValorPrincipal = quantidadeDeSoja * 2.10m + quantidadeDeMilho * 1.05m } }
            };
        }

        /// <summary>
        /// Total and net value are both quantity × price, so an item carries no discount. Taxable
        /// quantity and price repeat the commercial ones, and every item gets CFOP 5101 and fixed
        /// CST codes.
        /// </summary>
        private static NotaFiscalDeSaidaDTO.ItemDTO Item(int idItem, string descricao, decimal quantidade, decimal preco)
        {
            return new NotaFiscalDeSaidaDTO.ItemDTO
            {
                IdItem = idItem, IdUnidadeDeMedida = 1, IdLocalDeArmazenagem = Local, Especificacoes = descricao, CfopSaida = 5101, Quantidade = quantidade, ValorUnitario = preco,
                ValorTotal = quantidade * preco, QuantidadeTributavel = quantidade, ValorUnitarioDeTributacao = preco, ValorLiquido = quantidade * preco, CstIcms = "41", CstPis = "06", CstCofins = "06"
            };
        }

        public int SalvaNota(NotaFiscalDeSaidaDTO nota)
        {
            // Returns the id the service assigned to the saved note. The Dados assertion fails the
            // test if the save is refused.
            return Dados<NotaFiscalDeSaidaDTO>(Servico.SalvaNotaFiscalDeSaida(Sessao, Corpo(nota))).Id;
        }

        /// <summary>Saldo em quantidade e valor do item no local, depois de todos os movimentos.</summary>
        public (decimal, decimal) Saldo(int idItem)
        {
            return Banco.Le(r =>
            {
                // A query date far in the future makes the card include every movement recorded
                // for the item at the location.
                var ficha = r.FichasDeEstoque.ConsultaFicha(new FichaDeEstoqueBO.Chave { IdLocalDeArmazenagem = Local, IdItemDeEstoque = idItem }, new DateTime(2100, 1, 1));
                return (ficha.Saldo, ficha.Valor);
            });
        }

        /// <summary>As partidas (conta, débito, crédito) do lançamento da origem.</summary>
        public List<(int, decimal, decimal)> Partidas(string origem, int idOrigem)
        {
            // Returns null when no entry exists for the origin, instead of throwing, so tests can
            // assert that nothing was posted.
            return Banco.Le(r => r.LancamentosContabeis.Consulta(origem, idOrigem)?.Partidas.Select(p => (p.IdContaContabil, p.ValorDebito, p.ValorCredito)).ToList());
        }
    }
}
