/*
 * Exercises the packing service end to end against a fresh database for each test. Each test
 * registers packers, technical sheets, production orders, raw-grape entries and pallets through
 * PackingAPIService, sending JSON bodies. It then reads the stock cards, stock movements and
 * accounting entries the service wrote straight from the database. The constructor seeds four
 * stock items, two packing houses and opening stock of boxes and punnets, so every test starts
 * from the same balances. Small helpers wrap the service calls most tests repeat, and the expected
 * costs in each test are derived by hand from the seeded balances and the grape entered in that
 * test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Administracao;
using Domain.ContabilidadeGerencial;
using Domain.Estoques;
using Domain.IRPF;
using Domain.Packing;
using Newtonsoft.Json;
using VeldeVik.services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Packing: cada job pela classe do serviço (e os packing houses pelo programa iniciado), com o
    /// estoque e a contabilidade da produção conferidos à mão.
    /// </summary>
    public class PackingTests : IDisposable
    {
        /// <summary>
        /// Storage location of packing house 11 and of every stock card seeded or read here.
        /// Packing house 12 uses another location, so its stock never mixes with these balances.
        /// </summary>
        private const int Local = 1;
        /// <summary>
        /// Ledger accounts bound to the items and to packing house 11. The accounting asserts key
        /// their expected net balances by these numbers: grape and packaging are credited and
        /// product debited when a pallet is filled.
        /// </summary>
        private const int ContaUva = 901, ContaEmbalagens = 902, ContaProduto = 903, ContaContrapartida = 904;
        /// <summary>
        /// Reference production day. Orders are dated on it, grape entries default to the day
        /// before, and opening packaging stock to nine days before, so every input is already in
        /// stock when a pallet consumes it.
        /// </summary>
        private static readonly DateTime Dia = new DateTime(2026, 3, 10);
        /// <summary>
        /// Date past every movement a test writes. Saldo reads stock cards as of this date, so the
        /// opening balance it returns takes in all of them.
        /// </summary>
        private static readonly DateTime Fim = new DateTime(2100, 1, 1);

        /// <summary>
        /// Database created per test instance and released in Dispose. xUnit builds a new class
        /// instance for each test, so no test sees another's data.
        /// </summary>
        private readonly BancoDeTeste banco = new BancoDeTeste();
        private readonly PackingAPIService servico = new PackingAPIService();
        /// <summary>
        /// Ids returned while the constructor seeds data. idPacking is packing house 11, the house
        /// every helper uses by default.
        /// </summary>
        private readonly int idPacking, idUva, idCaixa, idCumbuca, idProduto;

        /// <summary>
        /// Seeds in a fixed order. Items come first because the packing houses and opening stock
        /// refer to their ids, then the packing houses, then the packaging stock. Grape has no
        /// opening stock; each test enters its own through Uva.
        /// </summary>
        public PackingTests()
        {
            idUva = Item("UVA", ContaUva);
            idCaixa = Item("CAIXA 8 KG", ContaEmbalagens);
            idCumbuca = Item("CUMBUCA", ContaEmbalagens);
            idProduto = Item("UVA EMBALADA 8 KG", ContaProduto);
            // Packing house 11 gets Local and the counter-account that grape entries are booked
            // against. Packing house 12 has only a different location and serves the per-house
            // listing and numbering checks.
            idPacking = banco.Le(r =>
            {
                var packings = WorkingUnit.GetDb().Banco.Tabela<PackingHouseBO>();
                packings.Add(new PackingHouseBO { Id = 11, Nome = "PACKING 11", IdLocalDeArmazenagem = Local, IdContaContabilDeContrapartida = ContaContrapartida });
                packings.Add(new PackingHouseBO { Id = 12, Nome = "PACKING 12", IdLocalDeArmazenagem = 2 });
                r.SubmitChanges();
                return 11;
            });
            // embalagens: caixa a 2,50 e cumbuca a 0,15
            Entrada(idCaixa, 200, 500);
            Entrada(idCumbuca, 5000, 750);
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
        /// Service methods take their bodies as streams, so each DTO is serialized with Json.NET
        /// and wrapped as UTF-8 bytes, the way a request body arrives.
        /// </summary>
        private static Stream Corpo(object corpo)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(corpo)));
        }

        private static void Sucesso(ApiResponseDTO resposta)
        {
            // Passes the service's own message as the assertion text, so a failed call shows why
            // the service refused it.
            Assert.True(resposta.IsSucesso, resposta.Mensagem);
        }

        /// <summary>
        /// Matches a fragment of the refusal message rather than the full text, so each assert pins
        /// only the part that names the rule broken.
        /// </summary>
        private static void Recusa(ApiResponseDTO resposta, string mensagem)
        {
            Assert.False(resposta.IsSucesso);
            Assert.Contains(mensagem, resposta.Mensagem);
        }

        /// <summary>
        /// Creates a stock item linked to a ledger account and returns the id assigned on
        /// SubmitChanges. The account chosen here decides where the accounting asserts expect each
        /// of the item's movements to be booked.
        /// </summary>
        private int Item(string nome, int idConta)
        {
            return banco.Le(r =>
            {
                var item = new ItemDeEstoqueBO { Nome = nome, IdTipo = 1, IdContaContabil = idConta };
                r.ItensDeEstoque.Salva(item);
                r.SubmitChanges();
                return item.Id;
            });
        }

        /// <summary>
        /// Writes an opening adjustment into the item's stock card at Local, dated nine days before
        /// Dia. valor is the total value, so unit cost is valor / quantidade; for boxes that is 500
        /// / 200 = 2.50.
        /// </summary>
        private void Entrada(int idItem, decimal quantidade, decimal valor)
        {
            banco.Le(r =>
            {
                var ficha = r.FichasDeEstoque.ConsultaFicha(new FichaDeEstoqueBO.Chave { IdLocalDeArmazenagem = Local, IdItemDeEstoque = idItem }, Dia.AddDays(-9));
                ficha.Entrada("Ajuste", 0, Dia.AddDays(-9), quantidade, valor);
                r.FichasDeEstoque.SalvaFicha(ficha);
                r.SubmitChanges();
                return 0;
            });
        }

        /// <summary>
        /// Returns quantity and total value on hand at Local. Example: after grape entries of 2000
        /// kg at 6000 and 500 kg at 1750, less a pallet's 40 kg at 124, it gives (2460, 7626).
        /// </summary>
        private (decimal Quantidade, decimal Valor) Saldo(int idItem)
        {
            var ficha = banco.Le(r => r.FichasDeEstoque.ConsultaFicha(new FichaDeEstoqueBO.Chave { IdLocalDeArmazenagem = Local, IdItemDeEstoque = idItem }, Fim));
            return (ficha.SaldoInicial, ficha.ValorInicial);
        }

        /// <summary>
        /// Lists the stock movements written for one source record, identified by the source text
        /// the service uses and that record's id.
        /// </summary>
        private List<MovimentoDeEstoqueBO> Movimentos(string origem, int idOrigem)
        {
            return banco.Le(r => r.MovimentosDeEstoque.ListaMovimentos(origem, idOrigem).ToList());
        }

        private LancamentoContabilBO Lancamento(string origem, int idOrigem)
        {
            // Finds the accounting entry for a source text and id. The tests expect null once the
            // source record is deleted or emptied.
            return banco.Le(r => r.LancamentosContabeis.Consulta(origem, idOrigem));
        }

        /// <summary>
        /// Collapses an entry's lines into net debit minus credit per account, so a balanced entry
        /// sums to zero and each assert compares one signed value per account. For a grape entry of
        /// 6000, the grape account is +6000 and the counter-account -6000.
        /// </summary>
        private static Dictionary<int, decimal> Saldos(LancamentoContabilBO lancamento)
        {
            return lancamento.Partidas.GroupBy(p => p.IdContaContabil).ToDictionary(g => g.Key, g => g.Sum(p => p.ValorDebito - p.ValorCredito));
        }

        /// <summary>
        /// Saves a packer in packing house idPacking, then finds its id by listing and matching the
        /// name, since the save response is not read. Names must therefore be unique within a test.
        /// </summary>
        private int Embaladeira(string nome)
        {
            Sucesso(servico.SalvaEmbaladeira(Sessao, Corpo(new EmbaladeiraDTO { Nome = nome, IdPackingHouse = idPacking })));
            return servico.ListaEmbaladeiras(Sessao).Dados<List<EmbaladeiraDTO>>().Single(e => e.Nome == nome).Id;
        }

        /// <summary>Ficha de caixas de 8 kg: uma caixa e 16 cumbucas por caixa.</summary>
        private int Ficha(string descricao = "UVA CX 8KG")
        {
            // Each 8 kg box consumes 8 kg of grape, one box item and 16 punnets. A five-box pallet
            // therefore takes 40 kg of grape, 5 boxes and 80 punnets.
            var ficha = new FichaTecnicaPackingDTO
            {
                Descricao = descricao,
                IdProduto = idProduto,
                IdMateriaPrima = idUva,
                PesoDaCaixa = 8,
                Embalagens = new List<FichaTecnicaPackingDTO.EmbalagemDTO>
                {
                    new FichaTecnicaPackingDTO.EmbalagemDTO { IdItemDeEstoque = idCaixa, QuantidadePorCaixa = 1 },
                    new FichaTecnicaPackingDTO.EmbalagemDTO { IdItemDeEstoque = idCumbuca, QuantidadePorCaixa = 16 }
                }
            };
            // The save response carries the new sheet's id in an IdentificadorDTO.
            return servico.SalvaFichaTecnica(Sessao, Corpo(ficha)).Dados<IdentificadorDTO>().Id;
        }

        private int Ordem(int idFicha, DateTime data, int? idPackingHouse = null)
        {
            // Defaults to packing house 11. Passing 12 creates an order for the other house, whose
            // pallets and listings are kept apart.
            var ordem = new OrdemDeProducaoPackingDTO { IdPackingHouse = idPackingHouse ?? idPacking, Data = data, IdFichaTecnica = idFicha };
            return servico.SalvaOrdemDeProducao(Sessao, Corpo(ordem)).Dados<IdentificadorDTO>().Id;
        }

        private void Uva(decimal quantidade, decimal valor, DateTime? data = null)
        {
            // Enters raw grape at packing house 11, dated the day before Dia unless a date is
            // given, so it is in stock before orders dated Dia consume it. valor is the total:
            // 2000 kg at 6000 costs 3.00 per kg.
            var entrada = new EntradaDeMateriaPrimaPackingDTO { IdPackingHouse = idPacking, Data = data ?? Dia.AddDays(-1), IdItemDeEstoque = idUva, Quantidade = quantidade, Valor = valor };
            Sucesso(servico.SalvaEntrada(Sessao, Corpo(entrada)));
        }

        /// <summary>Pallets novos da ordem, numerados pelo serviço; devolve os Ids.</summary>
        private List<int> Pallets(int idOrdem, int quantidade, int? idPackingHouse = null)
        {
            // Pallets are sent without an Id, so the service creates them and numbers each within
            // its packing house. The whole list goes in one call.
            var pallets = Enumerable.Range(0, quantidade).Select(_ => new PalletDaProducaoPackingDTO { IdOrdemDeProducao = idOrdem, IdPackingHouse = idPackingHouse ?? idPacking }).ToList();
            return servico.SalvaPalletsDaProducao(Sessao, Corpo(pallets)).Dados<List<IdentificadorDTO>>().Select(i => i.Id).ToList();
        }

        private ApiResponseDTO Enche(int idPallet, int idOrdem, params int[] embaladeiras)
        {
            // Each packer id passed becomes one new box with no Id. Repeating an id adds that many
            // boxes for the same packer, so five ids make a five-box pallet.
            return Enche(idPallet, idOrdem, embaladeiras.Select(e => new PalletDaProducaoPackingDTO.Caixa { IdEmbaladeira = e }).ToList());
        }

        private ApiResponseDTO Enche(int idPallet, int idOrdem, List<PalletDaProducaoPackingDTO.Caixa> caixas)
        {
            // Sends the pallet's full box list. Saving again replaces the previous boxes,
            // movements and accounting instead of adding to them. PesoDaFichaTecnica matches the 8
            // kg of Ficha.
            var pallet = new PalletDaProducaoPackingDTO { Id = idPallet, IdOrdemDeProducao = idOrdem, IdPackingHouse = idPacking, PesoDaFichaTecnica = 8, CaixasDetalhadas = caixas };
            return servico.SalvaPalletDaProducao(Sessao, Corpo(pallet));
        }

        [Fact]
        public void PackingHousesSaoListadosEConsultadosPeloProgramaIniciado()
        {
            // Goes through the running program's route rather than the service class, with the
            // session id and the packing-house id as path segments.
            var lista = ServidorDeTeste.Le("PackingAPIService", "PackingHouses/" + Sessao).Dados<List<PackingHouseDTO>>();
            Assert.Equal(new[] { "PACKING 11", "PACKING 12" }, lista.Select(p => p.Nome));

            var packing = ServidorDeTeste.Le("PackingAPIService", "PackingHouse/" + Sessao + "/12").Dados<PackingHouseDTO>();
            Assert.Equal(2, packing.IdLocalDeArmazenagem);
            // An unknown packing-house id yields null data.
            Assert.Null(ServidorDeTeste.Le("PackingAPIService", "PackingHouse/" + Sessao + "/99").Dados<PackingHouseDTO>());
        }

        [Fact]
        public void EmbaladeirasSaoSalvasConsultadasEExcluidasSoSemCaixas()
        {
            // Two packers; only the first gets a box on a pallet, which ties it to production.
            var ana = Embaladeira("ANA");
            var bia = Embaladeira("BIA");
            Assert.Equal("BIA", servico.ConsultaEmbaladeira(Sessao, bia.ToString()).Dados<EmbaladeiraDTO>().Nome);
            Uva(100, 300);
            var idOrdem = Ordem(Ficha(), Dia);
            Sucesso(Enche(Pallets(idOrdem, 1)[0], idOrdem, ana));

            // A packer with a box on any pallet cannot be deleted.
            Recusa(servico.ExcluiEmbaladeiras(Sessao, Corpo(new List<int> { ana })), "associada(s)");
            // a recusa de uma desfaz a exclusão das anteriores
            Recusa(servico.ExcluiEmbaladeiras(Sessao, Corpo(new List<int> { bia, ana })), "associada(s)");
            // A count of two confirms that nothing from the refused batch was kept.
            Assert.Equal(2, servico.ListaEmbaladeiras(Sessao).Dados<List<EmbaladeiraDTO>>().Count);
            // An unknown id also refuses the batch, so the free packer survives until it is
            // deleted alone in the next call.
            Recusa(servico.ExcluiEmbaladeiras(Sessao, Corpo(new List<int> { bia, 99 })), "não encontradas");
            Sucesso(servico.ExcluiEmbaladeiras(Sessao, Corpo(new List<int> { bia })));

            Assert.Equal(new[] { "ANA" }, servico.ListaEmbaladeiras(Sessao).Dados<List<EmbaladeiraDTO>>().Select(e => e.Nome));
            // Each registration change is logged as a performed transaction under the
            // packer-registration module.
            Assert.Contains("CADASTRO DE EMBALADEIRAS", banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<TransacaoRealizadaBO>().Select(t => t.Modulo).ToList()));
        }

        [Fact]
        public void ProducaoPorEmbaladeiraSomaCaixasEQuilosPorDiaComAFaixa()
        {
            // Boxes are credited to the packer recorded on each box and summed per order day, not
            // per pallet or order.
            var ana = Embaladeira("ANA");
            var bia = Embaladeira("BIA");
            Uva(1000, 3000);
            var idFicha = Ficha();
            var ordem1 = Ordem(idFicha, Dia);
            var ordem2 = Ordem(idFicha, Dia.AddDays(1));
            var pallets = Pallets(ordem1, 2);
            // 44 caixas de 8 kg da Ana no dia: 352 kg, acima de 350
            Sucesso(Enche(pallets[0], ordem1, Enumerable.Repeat(ana, 40).Concat(new[] { bia }).ToArray()));
            // Second pallet of the same order. Four more boxes for the first packer give 40 + 4 =
            // 44; one more for the second packer gives 2 boxes, or 16 kg.
            Sucesso(Enche(pallets[1], ordem1, ana, ana, ana, ana, bia));
            Sucesso(Enche(Pallets(ordem2, 1)[0], ordem2, ana));

            // The range covers both order days, so the next-day order appears as its own row.
            var filtro = new FiltroDaProducaoPorEmbaladeiraDTO { DataInicial = Dia, DataFinal = Dia.AddDays(1) };
            var producao = servico.ListaProducaoPorEmbaladeira(Sessao, Corpo(filtro)).Dados<List<ProducaoPorEmbaladeiraDTO>>();

            // One row per day and packer, each with boxes × 8 kg and a weight band. 352 kg falls
            // in the band above 350; 16 kg and 8 kg fall in the lowest band.
            Assert.Equal(new[]
            {
                (Dia, "ANA", 44, 352m, "351 a 400kg"),
                (Dia, "BIA", 2, 16m, "Até 350kg"),
                (Dia.AddDays(1), "ANA", 1, 8m, "Até 350kg")
            }, producao.Select(p => (p.Data, p.NomeDaEmbaladeira, p.Caixas, p.Quilos, p.Faixa)));

            // Filtered to one packer, the reconciled list keeps only that packer's two boxes.
            filtro.IdEmbaladeira = bia;
            var conciliada = servico.ListaProducaoConciliadaPorEmbaladeira(Sessao, Corpo(filtro)).Dados<List<ProducaoPorEmbaladeiraDTO>>();
            Assert.Equal(new[] { (bia, 2) }, conciliada.Select(p => (p.IdEmbaladeira, p.Caixas)));
        }

        [Fact]
        public void OrdensDeProducaoSaoSalvasNaArvoreListadasConsultadasEExcluidas()
        {
            // Three orders of packing house 11, spread over two months of one year and one month
            // of the next, plus one order of packing house 12 on Dia.
            var idFicha = Ficha();
            var marco = Ordem(idFicha, Dia);
            var abril = Ordem(idFicha, new DateTime(2026, 4, 2));
            var outroAno = Ordem(idFicha, new DateTime(2027, 1, 5));
            var outroPacking = Ordem(idFicha, Dia, 12);

            // The tree groups orders by packing house, then year, then month, and lists only
            // months that have orders.
            var arvore = servico.ListaArvoreDeOrdensDeProducaoPacking(Sessao).Dados<List<ArvoreDeOrdensDeProducaoPackingDTO>>();
            Assert.Equal(new[] { 11, 12 }, arvore.Select(a => a.IdPackingHouse));
            Assert.Equal(new[] { "2026:3,4", "2027:1" }, arvore[0].Anos.Select(a => a.Ano + ":" + string.Join(",", a.Meses.Select(m => m.Mes))));

            // Local function that turns a list response into order ids, so the three listing
            // levels can be compared by id and order.
            List<int> Ids(ApiResponseDTO resposta) => resposta.Dados<List<OrdemDeProducaoPackingDTO>>().Select(o => o.Id).ToList();
            Assert.Equal(new[] { marco, abril, outroAno }, Ids(servico.ListaOrdensDeProducaoPacking(Sessao, "11")));
            Assert.Equal(new[] { marco, abril }, Ids(servico.ListaOrdensDeProducaoAno(Sessao, "11", "2026")));
            Assert.Equal(new[] { abril }, Ids(servico.ListaOrdensDeProducaoMes(Sessao, "11", "2026", "4")));

            // Saving a consulted order with its Id updates it in place; the round trip shows the
            // observation is stored.
            var ordem = servico.ConsultaOrdemDeProducao(Sessao, abril.ToString()).Dados<OrdemDeProducaoPackingDTO>();
            ordem.Observacao = "talhão 3";
            Sucesso(servico.SalvaOrdemDeProducao(Sessao, Corpo(ordem)));
            Assert.Equal("talhão 3", servico.ConsultaOrdemDeProducao(Sessao, abril.ToString()).Dados<OrdemDeProducaoPackingDTO>().Observacao);

            // The unknown id 99 refuses the whole batch, so the packing-12 order is still there
            // for the next call to delete.
            Recusa(servico.ExcluiOrdensDeProducao(Sessao, Corpo(new List<int> { outroPacking, 99 })), "não encontradas");
            Sucesso(servico.ExcluiOrdensDeProducao(Sessao, Corpo(new List<int> { outroPacking, outroAno })));
            // With its only order gone, packing house 12 drops out of the tree.
            Assert.Equal(new[] { 11 }, servico.ListaArvoreDeOrdensDeProducaoPacking(Sessao).Dados<List<ArvoreDeOrdensDeProducaoPackingDTO>>().Select(a => a.IdPackingHouse));
            Assert.Null(servico.ConsultaOrdemDeProducao(Sessao, outroAno.ToString()).Dados<OrdemDeProducaoPackingDTO>());
        }

        [Fact]
        public void EntradaDeUvaEntraNoEstoqueEContabilizaEAAlteracaoNaoDuplica()
        {
            // 2000 kg for 6000, i.e. 3.00 per kg. As the first entry it gets id 1, which the
            // movement and entry lookups below rely on.
            Uva(2000, 6000);

            var movimento = Assert.Single(Movimentos("Matéria prima packing", 1));
            Assert.Equal((Local, idUva, true, 2000m, 6000m), (movimento.IdLocalDeArmazenagem, movimento.IdItemDeEstoque, movimento.IsEntrada, movimento.Quantidade, movimento.Valor));
            // The grape entry debits the grape account and credits packing house 11's
            // counter-account, 6000 each.
            var lancamento = Lancamento("Entrada de matéria prima packing", 1);
            Assert.Equal(new Dictionary<int, decimal> { [ContaUva] = 6000, [ContaContrapartida] = -6000 }, Saldos(lancamento));

            // Resending id 1 with a new date, quantity and value edits the entry. Its single
            // movement and single accounting entry are rewritten, not added to.
            var alteracao = new EntradaDeMateriaPrimaPackingDTO { Id = 1, IdPackingHouse = idPacking, Data = Dia, IdItemDeEstoque = idUva, Quantidade = 1500, Valor = 4800 };
            Sucesso(servico.SalvaEntrada(Sessao, Corpo(alteracao)));

            Assert.Equal(1500m, Assert.Single(Movimentos("Matéria prima packing", 1)).Quantidade);
            // The balance is the edited 1500 kg at 4800; nothing of the original 2000 kg remains.
            Assert.Equal((1500m, 4800m), Saldo(idUva));
            Assert.Equal(1, banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<LancamentoContabilBO>().Count(l => l.Origem == "Entrada de matéria prima packing")));
            Assert.Equal(4800m, Saldos(Lancamento("Entrada de matéria prima packing", 1))[ContaUva]);

            // An id with no stored entry is refused rather than creating a new one.
            alteracao.Id = 7;
            Recusa(servico.SalvaEntrada(Sessao, Corpo(alteracao)), "não encontrada");
        }

        [Fact]
        public void ExcluiEntradaRevalidaSaldosERemoveLancamentoEIrpfSoDepoisDoEncerramento()
        {
            // Turns IRPF on and sets its closing date after the first grape entry and before the
            // other two. Below, this decides whether an IRPF record is removed along with its
            // entry.
            banco.Le(r =>
            {
                var parametros = WorkingUnit.GetDb().Banco.Tabela<ParametroDeSistemaBO>();
                parametros.Add(new ParametroDeSistemaBO { Id = 1, Nome = "IRPF_ATIVADO", Valor = "S" });
                parametros.Add(new ParametroDeSistemaBO { Id = 2, Nome = "DATA_ENCERRAMENTO_IRPF", Valor = "2026-03-01" });
                r.SubmitChanges();
                return 0;
            });
            // Entry 1 is dated before the IRPF closing date; entries 2 and 3 come on the day
            // before Dia. Together they hold 1600 kg worth 5300.
            Uva(1000, 3000, new DateTime(2026, 2, 20));
            Uva(500, 2000, Dia.AddDays(-1));
            Uva(100, 300, Dia.AddDays(-1));
            // Copies every accounting entry written so far into an IRPF record with the same
            // source, source id and reference date, so the deletions below can be checked against
            // them.
            banco.Le(r =>
            {
                foreach (var lancamento in WorkingUnit.GetDb().Banco.Tabela<LancamentoContabilBO>().ToList())
                    r.LancamentosIRPF.Salva(new LancamentoIRPFBO { IdLancamentoContabil = lancamento.Id, Origem = lancamento.Origem, IdOrigem = lancamento.IdOrigem, DataReferencia = lancamento.DataReferencia.Value });
                r.SubmitChanges();
                return 0;
            });
            var idOrdem = Ordem(Ficha(), Dia);
            // Five boxes (40 kg) consume grape at the average cost of all three entries.
            Sucesso(Enche(Pallets(idOrdem, 1)[0], idOrdem, 1, 1, 1, 1, 1));
            // 40 kg a (3000 + 2000 + 300) / 1600 = 3,3125 o kg
            Assert.Equal(132.50m, Movimentos("Pallet de produção packing", 1).Single(m => m.IdItemDeEstoque == idUva).Valor);

            // ano agrícola encerrado: recusa e nada muda
            banco.Le(r =>
            {
                // Closed agricultural year covering entry 1's date but ending before the other
                // two, so only entry 1 becomes locked.
                WorkingUnit.GetDb().Banco.Tabela<AnoAgricolaBO>().Add(new AnoAgricolaBO { Id = 1, Nome = "2025/2026", DataInicial = new DateTime(2025, 7, 1), DataFinal = new DateTime(2026, 2, 28), IsEncerrado = true });
                r.SubmitChanges();
                return 0;
            });
            // Deleting entry 1 is refused because its date falls in the closed year, and its
            // movement stays.
            Recusa(servico.ExcluiEntrada(Sessao, Corpo(1)), "encerrado");
            Assert.Single(Movimentos("Matéria prima packing", 1));

            // Entry 2 lies outside the closed year, so its movement, accounting entry and record
            // are all removed.
            Sucesso(servico.ExcluiEntrada(Sessao, Corpo(2)));
            Assert.Empty(Movimentos("Matéria prima packing", 2));
            Assert.Null(Lancamento("Entrada de matéria prima packing", 2));
            Assert.Null(banco.Le(r => r.EntradaDeMateriaPrimaPacking.ConsultaEntrada(2)));
            // a saída do pallet é revalorizada: 40 kg a 3300 / 1100 = 3,00 o kg
            Assert.Equal(120m, Movimentos("Pallet de produção packing", 1).Single(m => m.IdItemDeEstoque == idUva).Valor);
            // The remaining 1000 + 100 = 1100 kg at 3300, less the pallet's 40 kg at 120, leaves
            // 1060 kg at 3180.
            Assert.Equal((1060m, 3180m), Saldo(idUva));
            // Entry 2 is dated after the IRPF closing date, so its IRPF record goes with it. Entry
            // 1 was never deleted and keeps its record.
            var irpf = banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<LancamentoIRPFBO>().Select(l => l.IdOrigem).ToList());
            Assert.DoesNotContain(2, irpf);
            Assert.Contains(1, irpf);

            // antes do encerramento do IRPF o lançamento do IRPF fica
            banco.Le(r =>
            {
                // Moves the IRPF closing date past entry 3's date.
                WorkingUnit.GetDb().Banco.Tabela<ParametroDeSistemaBO>().Single(p => p.Nome == "DATA_ENCERRAMENTO_IRPF").Valor = "2026-03-31";
                r.SubmitChanges();
                return 0;
            });
            // Entry 3's accounting entry is removed, but its IRPF record stays because its date no
            // longer falls after the closing date.
            Sucesso(servico.ExcluiEntrada(Sessao, Corpo(3)));
            Assert.Null(Lancamento("Entrada de matéria prima packing", 3));
            Assert.Contains(3, banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<LancamentoIRPFBO>().Select(l => l.IdOrigem).ToList()));
        }

        [Fact]
        public void FichasTecnicasSaoListadasConsultadasEExcluidasSoSemOrdens()
        {
            // Two sheets for the same product and grape. Only the larger one is used by an order,
            // so only it is protected from deletion.
            var grande = Ficha("UVA CX 8KG");
            var pequena = Ficha("UVA CX 4KG");
            var idOrdem = Ordem(grande, Dia);

            // Sheets come back sorted by description rather than by id, so the 4 kg sheet saved
            // second is listed first.
            Assert.Equal(new[] { "UVA CX 4KG", "UVA CX 8KG" }, servico.ListaFichasTecnicas(Sessao).Dados<List<FichaTecnicaPackingDTO>>().Select(f => f.Descricao));
            // The product lookup returns both sheets; looking up by the grape item returns none.
            Assert.Equal(2, servico.ListaFichasTecnicasPeloProduto(Sessao, idProduto.ToString()).Dados<List<FichaTecnicaPackingDTO>>().Count);
            Assert.Empty(servico.ListaFichasTecnicasPeloProduto(Sessao, idUva.ToString()).Dados<List<FichaTecnicaPackingDTO>>());
            Assert.Equal(new[] { grande }, servico.ListaFichasTecnicasDaOrdem(Sessao, idOrdem.ToString()).Dados<List<FichaTecnicaPackingDTO>>().Select(f => f.Id));
            var ficha = servico.ConsultaFichaTecnica(Sessao, grande.ToString()).Dados<FichaTecnicaPackingDTO>();
            Assert.Equal(new[] { (idCaixa, 1m), (idCumbuca, 16m) }, ficha.Embalagens.Select(e => (e.IdItemDeEstoque, e.QuantidadePorCaixa)));
            // The description lookup matches regardless of letter case.
            Assert.Equal(pequena, servico.ConsultaFichaTecnicaPelaDescricao(Sessao, "uva cx 4kg").Dados<FichaTecnicaPackingDTO>().Id);

            // A sheet used by an order is refused, whether alone or in a batch. The batch refusal
            // also keeps the unused sheet, as the count of two shows.
            Recusa(servico.ExcluiFichasTecnicas(Sessao, Corpo(new List<int> { grande })), "utilizadas em ordens");
            Recusa(servico.ExcluiFichasTecnicas(Sessao, Corpo(new List<int> { pequena, grande })), "utilizadas em ordens");
            Assert.Equal(2, servico.ListaFichasTecnicas(Sessao).Dados<List<FichaTecnicaPackingDTO>>().Count);
            // Sent alone, the unused sheet is deleted.
            Sucesso(servico.ExcluiFichasTecnicas(Sessao, Corpo(new List<int> { pequena })));
            Assert.Equal(new[] { grande }, servico.ListaFichasTecnicas(Sessao).Dados<List<FichaTecnicaPackingDTO>>().Select(f => f.Id));
        }

        [Fact]
        public void PalletsSaoNumeradosPorPackingHouseECaixasRecebemIdsNovos()
        {
            var idFicha = Ficha();
            var idOrdem = Ordem(idFicha, Dia);
            // Two new pallets for packing house 11 in one call get ids 1 and 2 and numbers "1" and
            // "2"; the number comes back in Dados.
            var numeros = servico.SalvaPalletsDaProducao(Sessao, Corpo(new[] { new PalletDaProducaoPackingDTO { IdOrdemDeProducao = idOrdem, IdPackingHouse = idPacking }, new PalletDaProducaoPackingDTO { IdOrdemDeProducao = idOrdem, IdPackingHouse = idPacking } }))
                .Dados<List<IdentificadorDTO>>();
            Assert.Equal(new[] { (1, "1"), (2, "2") }, numeros.Select(i => (i.Id, i.Dados)));
            // The first pallet of packing house 12 gets id 3 but number "1", since numbering runs
            // per packing house.
            Assert.Equal("1", servico.SalvaPalletsDaProducao(Sessao, Corpo(new[] { new PalletDaProducaoPackingDTO { IdOrdemDeProducao = Ordem(idFicha, Dia, 12), IdPackingHouse = 12 } })).Dados<List<IdentificadorDTO>>()[0].Dados);
            // Back in packing house 11, the next pallet gets id 4 and number "3", continuing that
            // house's own sequence.
            Assert.Equal("3", servico.SalvaPalletsDaProducao(Sessao, Corpo(new[] { new PalletDaProducaoPackingDTO { IdOrdemDeProducao = idOrdem, IdPackingHouse = idPacking } })).Dados<List<IdentificadorDTO>>()[0].Dados);
            // um pallet gravado de novo fica com o seu número; um lote recusado não grava nenhum
            Assert.Equal("2", servico.SalvaPalletsDaProducao(Sessao, Corpo(new[] { new PalletDaProducaoPackingDTO { Id = 2, IdOrdemDeProducao = idOrdem, IdPackingHouse = idPacking } })).Dados<List<IdentificadorDTO>>()[0].Dados);
            Recusa(servico.SalvaPalletsDaProducao(Sessao, Corpo(new[] { new PalletDaProducaoPackingDTO { IdOrdemDeProducao = idOrdem, IdPackingHouse = idPacking }, new PalletDaProducaoPackingDTO { Id = 99 } })), "não encontrado");
            // Ids 1, 2 and 4 remain for this order. Id 3 belongs to the packing-12 order, and the
            // pallet from the refused batch was never stored.
            Assert.Equal(new[] { 1, 2, 4 }, servico.ListaPalletsDaProducao(Sessao, idOrdem.ToString()).Dados<List<PalletDaProducaoPackingDTO>>().Select(p => p.Id));

            // Reserves three box ids before any box exists, so they start at 1.
            var reservados = servico.GeraIdsDeNovasCaixas(Sessao, "3").Dados<List<int>>();
            Assert.Equal(new[] { 1, 2, 3 }, reservados);
            Uva(100, 300);
            var ana = Embaladeira("ANA");
            // Pallet 1 gets one box carrying reserved id 2 and one new box with no Id.
            Sucesso(Enche(1, idOrdem, new List<PalletDaProducaoPackingDTO.Caixa> { new PalletDaProducaoPackingDTO.Caixa { Id = 2, IdEmbaladeira = ana }, new PalletDaProducaoPackingDTO.Caixa { IdEmbaladeira = ana } }));
            // The reserved id is kept. The new box gets 4, past every reserved id, so reserved 1
            // and 3 are not handed out.
            Assert.Equal(new[] { 2, 4 }, servico.ConsultaPalletDaProducao(Sessao, "1").Dados<PalletDaProducaoPackingDTO>().CaixasDetalhadas.Select(c => c.Id));
            // The next reservation continues after 4 with 5 and 6.
            Assert.Equal(new[] { 5, 6 }, servico.GeraIdsDeNovasCaixas(Sessao, "2").Dados<List<int>>());
        }

        [Fact]
        public void PalletCheioDaEntradaAoProdutoPelaUvaMaisEmbalagensEContabiliza()
        {
            var ana = Embaladeira("ANA");
            Uva(2000, 6000);
            // Together the two entries hold 2500 kg worth 7750, an average of 3.10 per kg.
            Uva(500, 1750);
            var idOrdem = Ordem(Ficha(), Dia);
            var idPallet = Pallets(idOrdem, 1)[0];

            // Five boxes for one packer: 40 kg of grape, 5 boxes and 80 punnets.
            var resposta = Enche(idPallet, idOrdem, ana, ana, ana, ana, ana);

            // The save response returns the pallet's own id.
            Assert.Equal(idPallet, resposta.Dados<IdentificadorDTO>().Id);
            var pallet = servico.ConsultaPalletDaProducao(Sessao, idPallet.ToString()).Dados<PalletDaProducaoPackingDTO>();
            // Caixas counts boxes, and Volume is boxes × 8 kg.
            Assert.Equal((5, 40m), (pallet.Caixas, pallet.Volume));
            // uva: 40 kg a 7750 / 2500 = 3,10; caixas: 5 a 2,50; cumbucas: 80 a 0,15
            var movimentos = Movimentos("Pallet de produção packing", idPallet);
            // Each input goes out at its average cost, and the product comes in at their sum: 124
            // + 12.5 + 12 = 148.5 for 5 boxes. Ordered by Id, the product entry is written last.
            Assert.Equal(new[] { (idUva, false, 40m, 124m), (idCaixa, false, 5m, 12.5m), (idCumbuca, false, 80m, 12m), (idProduto, true, 5m, 148.5m) },
                movimentos.OrderBy(m => m.Id).Select(m => (m.IdItemDeEstoque, m.IsEntrada, m.Quantidade, m.Valor)));
            Assert.Equal((5m, 148.5m), Saldo(idProduto));
            // Grape left: 2500 - 40 = 2460 kg and 7750 - 124 = 7626.
            Assert.Equal((2460m, 7626m), Saldo(idUva));
            var lancamento = Lancamento("Pallet de produção packing", idPallet);
            // Debit the product 148.5; credit grape 124 and the packaging account 24.5, since
            // boxes and punnets share that account (12.5 + 12).
            Assert.Equal(new Dictionary<int, decimal> { [ContaProduto] = 148.5m, [ContaUva] = -124m, [ContaEmbalagens] = -24.5m }, Saldos(lancamento));

            // gravar de novo troca os movimentos e o lançamento, não soma
            Sucesso(Enche(idPallet, idOrdem, ana, ana));
            // Still four movements, one per item, now for 2 boxes.
            Assert.Equal(4, Movimentos("Pallet de produção packing", idPallet).Count);
            // Two boxes value at 16 kg × 3.10 = 49.6, plus 2 × 2.50 = 5 for boxes and 32 × 0.15 =
            // 4.8 for punnets, giving 59.4.
            Assert.Equal((2m, 59.4m), Saldo(idProduto));
            Assert.Equal(1, banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<LancamentoContabilBO>().Count(l => l.Origem == "Pallet de produção packing")));

            // esvaziar o pallet devolve a uva e as embalagens
            Sucesso(servico.RemoveCaixasDosPallets(Sessao, Corpo(new List<int> { idPallet })));
            // The pallet remains but has no boxes, and the product's stock value is back to zero.
            Assert.Equal((0, 0m), (servico.ConsultaPalletDaProducao(Sessao, idPallet.ToString()).Dados<PalletDaProducaoPackingDTO>().Caixas, Saldo(idProduto).Valor));
            // Grape and boxes return to their balances before any pallet.
            Assert.Equal((2500m, 7750m), Saldo(idUva));
            Assert.Equal((200m, 500m), Saldo(idCaixa));
            Assert.Null(Lancamento("Pallet de produção packing", idPallet));
            // The packer no longer has any box recorded.
            Assert.Empty(banco.Le(r => r.PalletDaProducaoPacking.ListaCaixasDeEmbaladeira(ana)));
            // One unknown pallet id refuses the whole call.
            Recusa(servico.RemoveCaixasDosPallets(Sessao, Corpo(new List<int> { idPallet, 99 })), "não foram encontrados");
        }

        [Fact]
        public void PalletSemUvaOuComCaixaDeOutroPalletNaoGravaNada()
        {
            var ana = Embaladeira("ANA");
            // Only 20 kg of grape, at 3.00 per kg.
            Uva(20, 60);
            var idOrdem = Ordem(Ficha(), Dia);
            var pallets = Pallets(idOrdem, 2);
            // Two boxes take 16 kg, leaving 4 kg worth 12.
            Sucesso(Enche(pallets[0], idOrdem, ana, ana));

            // 3 caixas pedem 24 kg com 4 kg de saldo: recusa e desfaz o pallet e as caixas
            Recusa(Enche(pallets[1], idOrdem, ana, ana, ana), "Saldo insuficiente");
            // The second pallet keeps zero boxes and no movements, and the packer still has only
            // the first pallet's two boxes.
            Assert.Equal(0, servico.ConsultaPalletDaProducao(Sessao, pallets[1].ToString()).Dados<PalletDaProducaoPackingDTO>().Caixas);
            Assert.Empty(Movimentos("Pallet de produção packing", pallets[1]));
            Assert.Equal(2, banco.Le(r => r.PalletDaProducaoPacking.ListaCaixasDeEmbaladeira(ana)).Count);

            // caixa do primeiro pallet: a resposta devolve os Ids em conflito e nada é gravado
            var caixas = servico.ConsultaPalletDaProducao(Sessao, pallets[0].ToString()).Dados<PalletDaProducaoPackingDTO>().CaixasDetalhadas;
            // Sends the first pallet's boxes, with their Ids, plus one new box to the second
            // pallet.
            var resposta = Enche(pallets[1], idOrdem, caixas.Concat(new[] { new PalletDaProducaoPackingDTO.Caixa { IdEmbaladeira = ana } }).ToList());
            // A box-id conflict is not reported as a failure. The call succeeds and lists the
            // conflicting ids comma-separated in Dados, while the first pallet keeps both boxes
            // and grape is untouched.
            Assert.True(resposta.IsSucesso);
            Assert.Equal(string.Join(",", caixas.Select(c => c.Id)), resposta.Dados<IdentificadorDTO>().Dados);
            Assert.Equal(2, servico.ConsultaPalletDaProducao(Sessao, pallets[0].ToString()).Dados<PalletDaProducaoPackingDTO>().CaixasDetalhadas.Count);
            Assert.Equal((4m, 12m), Saldo(idUva));
        }

        [Fact]
        public void DeletaPalletsRemoveCaixasMovimentosELancamentos()
        {
            var ana = Embaladeira("ANA");
            // 100 kg at 3.00 per kg; the two pallets take 16 kg and 8 kg.
            Uva(100, 300);
            var idOrdem = Ordem(Ficha(), Dia);
            var pallets = Pallets(idOrdem, 2);
            Sucesso(Enche(pallets[0], idOrdem, ana, ana));
            Sucesso(Enche(pallets[1], idOrdem, ana));

            // Deletion takes pallet DTOs, but only their Id is filled here.
            Sucesso(servico.DeletaPalletsDaProducao(Sessao, Corpo(new[] { new PalletDaProducaoPackingDTO { Id = pallets[0] } })));

            Assert.Equal(new[] { pallets[1] }, servico.ListaPalletsDaProducao(Sessao, idOrdem.ToString()).Dados<List<PalletDaProducaoPackingDTO>>().Select(p => p.Id));
            Assert.Empty(Movimentos("Pallet de produção packing", pallets[0]));
            Assert.Null(Lancamento("Pallet de produção packing", pallets[0]));
            Assert.Single(banco.Le(r => r.PalletDaProducaoPacking.ListaCaixasDeEmbaladeira(ana)));
            // Only the remaining pallet's 8 kg at 24 is out of stock: 100 - 8 = 92 kg and 300 - 24
            // = 276.
            Assert.Equal((92m, 276m), Saldo(idUva));
            // An unknown pallet id is refused.
            Recusa(servico.DeletaPalletsDaProducao(Sessao, Corpo(new[] { new PalletDaProducaoPackingDTO { Id = 99 } })), "não encontrado");
        }

        [Fact]
        public void ExpedicaoEConsultadaEDaANotaDeRemessaDosPallets()
        {
            var ana = Embaladeira("ANA");
            Uva(100, 300);
            var idOrdem = Ordem(Ficha(), Dia);
            // Three pallets; the third is left empty and is not shipped.
            var pallets = Pallets(idOrdem, 3);
            Sucesso(Enche(pallets[0], idOrdem, ana, ana, ana));
            Sucesso(Enche(pallets[1], idOrdem, ana));

            // The shipment lists the first two pallets by id.
            var expedicao = new ExpedicaoPackingDTO { IdPackingHouse = idPacking, Data = Dia.AddDays(1), Destinatario = "CEASA", Placa = "ABC1D23", IdsPalletsDaProducao = new List<int> { pallets[0], pallets[1] } };
            var id = servico.SalvaExpedicao(Sessao, Corpo(expedicao)).Dados<IdentificadorDTO>().Id;

            Assert.Equal("ABC1D23", servico.ConsultaExpedicao(Sessao, id.ToString()).Dados<ExpedicaoPackingDTO>().Placa);
            var nota = servico.ConsultaNotaDeRemessaDeUva(Sessao, id.ToString()).Dados<NotaDeRemessaDeUvaDTO>();
            // Remittance note totals: 3 + 1 = 4 boxes and 4 × 8 = 32 kg, under packing house 11's
            // name.
            Assert.Equal(("PACKING 11", "CEASA", 4, 32m), (nota.PackingHouse, nota.Destinatario, nota.TotalDeCaixas, nota.TotalDeQuilos));
            // One line per shipped pallet, with its number within the packing house, product name,
            // boxes and kg.
            Assert.Equal(new[] { (1, "UVA EMBALADA 8 KG", 3, 24m), (2, "UVA EMBALADA 8 KG", 1, 8m) }, nota.Itens.Select(i => (i.NumeroDoPallet, i.Produto, i.Caixas, i.Quilos)));
            // Saving with an unknown Id is refused rather than creating a shipment.
            Recusa(servico.SalvaExpedicao(Sessao, Corpo(new ExpedicaoPackingDTO { Id = 99 })), "não encontrada");
        }

        [Fact]
        public void DescartesSaoSalvosEConsultadosPelaOrdem()
        {
            var idOrdem = Ordem(Ficha(), Dia);
            // Two discard lines for one order; quantities may carry decimals.
            var descarte = new DescarteDeMateriaPrimaPackingDTO
            {
                IdOrdemDeProducao = idOrdem,
                Data = Dia,
                Itens = new List<DescarteDeMateriaPrimaPackingDTO.Item> { new DescarteDeMateriaPrimaPackingDTO.Item { Motivo = "PODRIDÃO", Quantidade = 35.5m }, new DescarteDeMateriaPrimaPackingDTO.Item { Motivo = "BAGAS", Quantidade = 12 } }
            };
            var id = servico.SalvaDescartes(Sessao, Corpo(descarte)).Dados<IdentificadorDTO>().Id;

            // Discards are fetched by order id, not discard id. The lines get ids 1 and 2 in the
            // order sent.
            var gravado = servico.ConsultaDescartes(Sessao, idOrdem.ToString()).Dados<DescarteDeMateriaPrimaPackingDTO>();
            Assert.Equal(id, gravado.Id);
            Assert.Equal(new[] { (1, "PODRIDÃO", 35.5m), (2, "BAGAS", 12m) }, gravado.Itens.Select(i => (i.Id, i.Motivo, i.Quantidade)));
            // An order with no discards gives null.
            Assert.Null(servico.ConsultaDescartes(Sessao, "99").Dados<DescarteDeMateriaPrimaPackingDTO>());
        }

        [Fact]
        public void ConfirmacoesDeEntregaMarcamOPalletESaoListadasPelaOrdem()
        {
            var idOrdem = Ordem(Ficha(), Dia);
            var pallets = Pallets(idOrdem, 2);
            var outraOrdem = Ordem(Ficha("OUTRA"), Dia);
            var outroPallet = Pallets(outraOrdem, 1)[0];
            // Two events for the first pallet, an hour apart, and one for a pallet of another
            // order.
            var confirmacoes = new[]
            {
                new ConfirmacaoDeEntregaPackingDTO { IdPalletDaProducao = pallets[0], DataEHora = Dia.AddHours(30), Evento = "PORTARIA" },
                new ConfirmacaoDeEntregaPackingDTO { IdPalletDaProducao = pallets[0], DataEHora = Dia.AddHours(31), Evento = "ENTREGUE" },
                new ConfirmacaoDeEntregaPackingDTO { IdPalletDaProducao = outroPallet, DataEHora = Dia.AddHours(32), Evento = "ENTREGUE" }
            };
            Sucesso(servico.SalvaConfirmacoesDeEntrega(Sessao, Corpo(confirmacoes)));
            // pallet inexistente: nada do pedido fica gravado
            Assert.False(servico.SalvaConfirmacoesDeEntrega(Sessao, Corpo(new[] { new ConfirmacaoDeEntregaPackingDTO { IdPalletDaProducao = pallets[1], DataEHora = Dia, Evento = "PORTARIA" }, new ConfirmacaoDeEntregaPackingDTO { IdPalletDaProducao = 99 } })).IsSucesso);

            var pallet = servico.ConsultaPalletDaProducao(Sessao, pallets[0].ToString()).Dados<PalletDaProducaoPackingDTO>();
            // The pallet points at its latest event, id 2, and its confirmation time is that
            // event's time.
            Assert.Equal((2, Dia.AddHours(31)), (pallet.IdUltimoEvento, pallet.DataDaConfirmacao));
            Assert.Null(servico.ConsultaPalletDaProducao(Sessao, pallets[1].ToString()).Dados<PalletDaProducaoPackingDTO>().DataDaConfirmacao);
            // Only this order's events are listed, in the order they were saved.
            Assert.Equal(new[] { "PORTARIA", "ENTREGUE" }, servico.ListaConfirmacoesDeEntrega(Sessao, idOrdem.ToString()).Dados<List<ConfirmacaoDeEntregaPackingDTO>>().Select(c => c.Evento));
        }

        [Fact]
        public void SalvaNotaGravaAsNotasDaOrdemEANotaDeRemessaDosPalletsConfirmados()
        {
            var idOrdem = Ordem(Ficha(), Dia);
            var pallets = Pallets(idOrdem, 2);
            // Confirming both pallets makes them appear among the order's confirmed pallets.
            Sucesso(servico.SalvaConfirmacoesDeEntrega(Sessao, Corpo(pallets.Select(p => new ConfirmacaoDeEntregaPackingDTO { IdPalletDaProducao = p, DataEHora = Dia.AddDays(1) }).ToList())));
            var ordem = servico.ConsultaOrdemDeProducao(Sessao, idOrdem.ToString()).Dados<OrdemDeProducaoPackingDTO>();
            Assert.Equal(2, ordem.PalletsConfirmados.Count);

            // Output invoices are linked by id. One pallet also gets remittance invoice 501; the
            // other gets none.
            ordem.NotasFiscaisDeSaida = new List<IdentificadorDTO> { new IdentificadorDTO { Id = 501 }, new IdentificadorDTO { Id = 502 } };
            ordem.PalletsConfirmados[0].NotaFiscalDeRemessa = new IdentificadorDTO { Id = 501 };
            // SalvaNota answers with the order's id.
            Assert.Equal(idOrdem, servico.SalvaNota(Sessao, Corpo(ordem)).Dados<IdentificadorDTO>().Id);

            var gravada = servico.ConsultaOrdemDeProducao(Sessao, idOrdem.ToString()).Dados<OrdemDeProducaoPackingDTO>();
            Assert.Equal(new[] { 501, 502 }, gravada.NotasFiscaisDeSaida.Select(n => n.Id));
            // Each confirmed pallet keeps its own remittance invoice, with null where none was
            // set.
            Assert.Equal(new int?[] { 501, null }, gravada.PalletsConfirmados.Select(p => p.NotaFiscalDeRemessa?.Id));

            // A second order whose body carries the first order's confirmed pallets.
            var outraOrdem = servico.ConsultaOrdemDeProducao(Sessao, Ordem(Ficha("OUTRA"), Dia).ToString()).Dados<OrdemDeProducaoPackingDTO>();
            outraOrdem.PalletsConfirmados = gravada.PalletsConfirmados;
            outraOrdem.NotasFiscaisDeSaida = new List<IdentificadorDTO> { new IdentificadorDTO { Id = 503 } };
            // The first order's pallets are rejected as not found for this order, and the whole
            // save is dropped, so the new order keeps no invoices.
            Recusa(servico.SalvaNota(Sessao, Corpo(outraOrdem)), "Pallet da produção não encontrado");
            Assert.Empty(servico.ConsultaOrdemDeProducao(Sessao, outraOrdem.Id.ToString()).Dados<OrdemDeProducaoPackingDTO>().NotasFiscaisDeSaida);
        }
    }
}
