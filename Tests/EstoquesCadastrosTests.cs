/*
 * Drives the stock registration endpoints of EstoquesAPIService through ServidorDeTeste and checks
 * the results both in the HTTP replies and directly in the test database. xUnit builds a new class
 * instance for each test and calls Dispose afterwards, so every test gets its own BancoDeTeste.
 * The session of that database is added to every posted path. Helpers seed rows straight through
 * the repositories inside banco.Le, so setup skips the API and its approval rules, while the
 * assertions go back through the API or read the tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Constants.Constants;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Administracao;
using Domain.Estoques;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Cadastros do estoque pelo programa iniciado (HTTP): itens e o seu processo de aprovação,
    /// equivalências de fornecedores, unidades de medida, balanças e pesagens offline, lotes.
    /// </summary>
    public class EstoquesCadastrosTests : IDisposable
    {
        private const string Servico = "EstoquesAPIService";

        private readonly BancoDeTeste banco = new BancoDeTeste();

        public void Dispose()
        {
            banco.Dispose();
        }

        private string Sessao
        {
            get { return banco.Sessao.SessionId; }
        }

        /// <summary>
        /// Posted paths end with "/" plus the session id. The optional sessao replaces the test
        /// session so a call can run as another user, as the balance lock test does with the second
        /// user's session.
        /// </summary>
        private ApiResponseDTO Posta(string caminho, object corpo, string sessao = null)
        {
            return ServidorDeTeste.Posta(Servico, caminho + "/" + (sessao ?? Sessao), corpo);
        }

        private ApiResponseDTO Le(string caminho)
        {
            // Unlike Posta, this adds no session, so read paths must already include Sessao
            // wherever the route expects it.
            return ServidorDeTeste.Le(Servico, caminho);
        }

        private static void Sucesso(ApiResponseDTO resposta)
        {
            Assert.True(resposta.IsSucesso, resposta.Mensagem);
        }

        /// <summary>
        /// Checks both that the call failed and that the message contains the fragment, so a
        /// failure for some other reason still breaks the test.
        /// </summary>
        private static void Falha(ApiResponseDTO resposta, string trecho)
        {
            Assert.False(resposta.IsSucesso);
            Assert.Contains(trecho, resposta.Mensagem);
        }

        /// <summary>
        /// Saves the item through the repository, skipping the API and therefore the approval
        /// process. Its Id is read only after SubmitChanges, and banco.Le hands back whatever the
        /// lambda returns.
        /// </summary>
        private int Item(string nome)
        {
            return banco.Le(r =>
            {
                var item = new ItemDeEstoqueBO { Nome = nome, IdTipo = 1, Classe = ClassesDeEstoque.NaoEspecificada };
                r.ItensDeEstoque.Salva(item);
                r.SubmitChanges();
                return item.Id;
            });
        }

        /// <summary>
        /// Inserts the system parameter with value "S" straight into the table; the tests that call
        /// this then expect item saves to open a process instead of writing the item. An item that
        /// must already exist unchanged has to be created before this call. The 0 return only
        /// satisfies banco.Le.
        /// </summary>
        private void LigaProcessoDeCadastro()
        {
            banco.Le(r =>
            {
                WorkingUnit.GetDb().Banco.Tabela<ParametroDeSistemaBO>().Add(new ParametroDeSistemaBO { Id = 1, Nome = "HABILITAR_PROCESSO_CADASTRO_ITENS_ESTOQUE", Valor = "S" });
                r.SubmitChanges();
                return 0;
            });
        }

        [Fact]
        public void ItemDeEstoqueGravadoListadoEExcluido()
        {
            // The second item is sent without a Classe, and the assertions below expect it to come
            // back as NaoEspecificada.
            var adubo = Posta("ItensDeEstoque/Salva", new ItemDeEstoqueDTO { Nome = "ADUBO 04-14-08", IdTipo = 2, Classe = ClassesDeEstoque.Fertilizantes }).Dados<ItemDeEstoqueDTO>();
            var soja = Posta("ItensDeEstoque/Salva", new ItemDeEstoqueDTO { Nome = "SOJA", IdTipo = 2, IsProdutoAgricola = true }).Dados<ItemDeEstoqueDTO>();

            Assert.True(adubo.Id > 0);
            Assert.Equal(ClassesDeEstoque.NaoEspecificada, soja.Classe);
            // Both items use IdTipo 2, so listing type 2 returns them in save order and type 3
            // returns nothing. ProdutosNaoAgricolas leaves out SOJA because it is flagged
            // IsProdutoAgricola.
            Assert.Equal(new[] { "ADUBO 04-14-08", "SOJA" }, Le("ItensDeEstoque/ItensDoTipo/" + Sessao + "/2").Dados<List<ItemDeEstoqueDTO>>().Select(i => i.Nome));
            Assert.Empty(Le("ItensDeEstoque/ItensDoTipo/" + Sessao + "/3").Dados<List<ItemDeEstoqueDTO>>());
            Assert.Equal(new[] { adubo.Id }, Le("ItensDeEstoque/ProdutosNaoAgricolas/" + Sessao).Dados<List<ItemDeEstoqueDTO>>().Select(i => i.Id));

            // After the deletion the item is gone. The audit rows for module "ITENS DE ESTOQUE"
            // read as operation plus id: the two inclusions in save order, then the exclusion of
            // SOJA.
            Sucesso(Posta("ItensDeEstoque/Exclui", soja.Id));
            Assert.Null(banco.Le(r => r.ItensDeEstoque.Consulta(soja.Id)));
            var auditoria = banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<TransacaoRealizadaBO>().Where(t => t.Modulo == "ITENS DE ESTOQUE").Select(t => t.Operacao + " " + t.Ids).ToList());
            Assert.Equal(new[] { "INCLUSÃO " + adubo.Id, "INCLUSÃO " + soja.Id, "EXCLUSÃO " + soja.Id }, auditoria);
        }

        [Fact]
        public void ItemComMovimentoDeEstoqueNaoEExcluido()
        {
            // A single entry movement against the item is enough for the deletion to be refused
            // with a message about stock movements, and the item must still be stored afterwards.
            var id = Item("DIESEL");
            banco.Le(r =>
            {
                r.MovimentosDeEstoque.SalvaMovimento(new MovimentoDeEstoqueBO { Origem = "Ajuste", Data = new DateTime(2026, 3, 1), IdLocalDeArmazenagem = 1, IdItemDeEstoque = id, IsEntrada = true, Quantidade = 10, Valor = 60 });
                r.SubmitChanges();
                return 0;
            });

            Falha(Posta("ItensDeEstoque/Exclui", id), "movimentos de estoque");
            Assert.NotNull(banco.Le(r => r.ItensDeEstoque.ConsultaSemUsarCache(id)));
        }

        [Fact]
        public void InclusaoPeloProcessoDeCadastroSoGravaOItemAoSerAprovada()
        {
            // The process is enabled before any item exists, so Salva echoes the item with Id 0
            // and writes nothing to the item table.
            LigaProcessoDeCadastro();

            var eco = Posta("ItensDeEstoque/Salva", new ItemDeEstoqueDTO { Nome = "CALCÁRIO", IdTipo = 2 }).Dados<ItemDeEstoqueDTO>();
            Assert.Equal(0, eco.Id);
            Assert.Empty(banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<ItemDeEstoqueBO>().ToList()));

            // Exactly one pending process must exist, carrying the item name and the Inclusao
            // operation.
            var pendente = Assert.Single(Posta("ProcessosDeCadastroDeItensDeEstoque/ListaProcessos", new FiltroDeProcessosDeCadastroDeItensDeEstoqueDTO { Situacao = SituacoesDeProcessos.Pendente })
                .Dados<List<ProcessoDeCadastroDeItemDeEstoqueDTO>>());
            Assert.Equal("CALCÁRIO", pendente.NomeDoItem);
            Assert.Equal(OperacoesDeProcessos.Inclusao, pendente.Operacao);

            // Posting an Aprovacao event on the process is what creates the item, and the reply
            // returns it with a real Id.
            var item = Posta("ProcessosDeCadastroDeItensDeEstoque/SalvaEvento", new EventoDeItemDeEstoqueDTO { IdProcesso = pendente.Id, TipoDeEvento = EventosDeItemDeEstoque.Aprovacao })
                .Dados<ItemDeEstoqueDTO>();
            Assert.Equal("CALCÁRIO", item.Nome);
            Assert.True(item.Id > 0);

            // The approved process points to the new item and holds two events: the opening one
            // without comments, recorded under the session user TESTE, and the approval with
            // comments "APROVADO".
            var processo = Le("ProcessosDeCadastroDeItensDeEstoque/Processo/" + Sessao + "/" + pendente.Id).Dados<ProcessoDeCadastroDeItemDeEstoqueDTO>();
            Assert.Equal(SituacoesDeProcessos.Aprovado, processo.Situacao);
            Assert.Equal(item.Id, processo.IdItemDeEstoque);
            Assert.Equal(new[] { null, "APROVADO" }, processo.Eventos.Select(e => e.Comentarios));
            Assert.Equal("TESTE", processo.Eventos[0].NomeDoUsuario);
        }

        [Fact]
        public void ItemComProcessoPendenteNaoRecebeOutro()
        {
            // The item is created before the process is enabled, so it is stored directly and
            // serves as the unchanged original.
            var id = Item("GLIFOSATO");
            LigaProcessoDeCadastro();
            var alteracao = new ItemDeEstoqueDTO { Id = id, Nome = "GLIFOSATO 480", IdTipo = 1, Classe = ClassesDeEstoque.DefensivosAgricolas };

            // The first change is accepted but only opens a pending Alteracao process. The second
            // is refused while that process is still pending.
            Sucesso(Posta("ItensDeEstoque/Salva", alteracao));
            Falha(Posta("ItensDeEstoque/Salva", alteracao), "processo de cadastro pendente");

            // The stored item keeps its old name, the process keeps original data containing the
            // quoted old name, and only the first attempt produced an event.
            Assert.Equal("GLIFOSATO", banco.Le(r => r.ItensDeEstoque.ConsultaSemUsarCache(id)).Nome);
            var processo = banco.Le(r => r.Processos.ConsultaProcessoPendente(OrigensDeProcessos.ItemDeEstoque, id));
            Assert.Equal(OperacoesDeProcessos.Alteracao, processo.Operacao);
            Assert.Contains("\"GLIFOSATO\"", processo.DadosOriginais);
            Assert.Single(processo.Eventos);
        }

        [Fact]
        public void EquivalenciaDoFornecedorGravadaPelaChaveEListada()
        {
            var idA = Item("SEMENTE A");
            var idB = Item("SEMENTE B");

            // Saving again with the same supplier, class and value replaces the target item
            // instead of adding a row, so the listing has one entry pointing to SEMENTE B. An
            // equivalence to a nonexistent item id is refused.
            Sucesso(Posta("EquivalenciasFornecedores/Salva", new EquivalenciasFornecedorDTO.Item { IdFornecedor = 7, Classe = "ItemDeEstoque", Valor = "SEM-001", IdEquivalente = idA }));
            Sucesso(Posta("EquivalenciasFornecedores/Salva", new EquivalenciasFornecedorDTO.Item { IdFornecedor = 7, Classe = "ItemDeEstoque", Valor = "SEM-001", IdEquivalente = idB }));
            Falha(Posta("EquivalenciasFornecedores/Salva", new EquivalenciasFornecedorDTO.Item { IdFornecedor = 7, Classe = "ItemDeEstoque", Valor = "SEM-002", IdEquivalente = 999 }), "Item de estoque não encontrado");

            var equivalencias = Posta("EquivalenciasFornecedores/ListaEquivalenciasDoFornecedor", 7).Dados<EquivalenciasFornecedorDTO>();
            var equivalencia = Assert.Single(equivalencias.Itens);
            Assert.Equal("SEM-001", equivalencia.Valor);
            Assert.Equal(idB, equivalencia.IdEquivalente);
            // A supplier id with no equivalences gets an empty list, not a failure.
            Assert.Empty(Posta("EquivalenciasFornecedores/ListaEquivalenciasDoFornecedor", 8).Dados<EquivalenciasFornecedorDTO>().Itens);
        }

        [Fact]
        public void UnidadeDeMedidaGravadaListadaEExcluida()
        {
            // The abbreviation is stored upper-cased, so "KG" clashes with the stored "kg" and the
            // second unit is refused. The list then holds only the first unit, now with "KG".
            var id = Posta("UnidadesDeMedida/SalvaUnidade", new UnidadeDeMedidaDTO { Nome = "Quilograma", Abreviatura = "kg" }).Dados<IdentificadorDTO>().Id;
            Falha(Posta("UnidadesDeMedida/SalvaUnidade", new UnidadeDeMedidaDTO { Nome = "Quilo", Abreviatura = "KG" }), "Já existe a unidade de medida KG");

            var unidade = Assert.Single(Le("UnidadesDeMedida/" + Sessao).Dados<List<UnidadeDeMedidaDTO>>());
            Assert.Equal(id, unidade.Id);
            Assert.Equal("KG", unidade.Abreviatura);

            // After the deletion the unit list is empty.
            Sucesso(Posta("UnidadesDeMedida/ExcluiUnidade", id));
            Assert.Empty(Le("UnidadesDeMedida/" + Sessao).Dados<List<UnidadeDeMedidaDTO>>());
        }

        [Fact]
        public void PesagensParaUsoOfflineBloqueiamABalancaAteOEncerramento()
        {
            // Weighings are seeded directly. Ids 1 and 2 fall inside the requested period, the
            // second at 23:59 of its last day. Id 3 falls on the following day, and id 4 belongs
            // to another balance.
            var id = Posta("Balancas/Salva", new BalancaDTO { Nome = "BALANÇA DA MOEGA" }).Dados<IdentificadorDTO>().Id;
            banco.Le(r =>
            {
                var pesagens = WorkingUnit.GetDb().Banco.Tabela<PesagemBO>();
                pesagens.Add(new PesagemBO { Id = 1, IdBalanca = id, DataEHora = new DateTime(2026, 3, 2, 8, 0, 0), Placa = "ABC1D23", PesoBruto = 45000, Tara = 15000 });
                pesagens.Add(new PesagemBO { Id = 2, IdBalanca = id, DataEHora = new DateTime(2026, 3, 2, 23, 59, 0), Placa = "EFG4H56", PesoBruto = 30000, Tara = 12000 });
                pesagens.Add(new PesagemBO { Id = 3, IdBalanca = id, DataEHora = new DateTime(2026, 3, 3, 7, 0, 0), Placa = "ABC1D23", PesoBruto = 44000, Tara = 15000 });
                pesagens.Add(new PesagemBO { Id = 4, IdBalanca = id + 1, DataEHora = new DateTime(2026, 3, 2, 9, 0, 0), Placa = "XYZ9K87", PesoBruto = 20000, Tara = 9000 });
                r.SubmitChanges();
                return 0;
            });
            var caminho = "Pesagens/PesagensParaUsoOffline/" + Sessao + "/" + id + "/2026-03-01/2026-03-02";

            // Only ids 1 and 2 come back, so the end date covers its whole day. Net weight of the
            // first is 45000 − 15000 = 30000. The read also locks the balance to the session user,
            // so an immediate second read is refused naming TESTE.
            var lidas = Le(caminho).Dados<List<PesagemDTO>>();
            Assert.Equal(new[] { 1, 2 }, lidas.Select(p => p.Id));
            Assert.Equal(30000m, lidas[0].PesoLiquido);
            Assert.Equal(banco.Usuario.Id, banco.Le(r => r.Balancas.ConsultaBalanca(id)).IdUsuarioBloqueador);
            Falha(Le(caminho), "Balança bloqueada por TESTE!");

            // Closing the offline use clears the lock. Closing it again fails because the balance
            // is no longer in offline use.
            Sucesso(Posta("Balancas/EncerraPesagemOffline", id));
            Assert.Null(banco.Le(r => r.Balancas.ConsultaBalanca(id)).IdUsuarioBloqueador);
            Falha(Posta("Balancas/EncerraPesagemOffline", id), "não está sendo utilizada offline");
        }

        [Fact]
        public void PesagemOfflineSoEEncerradaPorQuemBloqueouABalanca()
        {
            var id = Posta("Balancas/Salva", new BalancaDTO { Nome = "BALANÇA 2" }).Dados<IdentificadorDTO>().Id;
            // A second user and session are created so the lock can belong to someone other than
            // the test user.
            var outro = banco.Le(r =>
            {
                var usuario = new UsuarioBO { Nome = "OPERADOR" };
                r.Usuarios.SalvaUsuario(usuario);
                r.SubmitChanges();
                return usuario;
            });
            var sessaoDoOutro = SessionController.CreateSession(banco.Nome, outro, null);
            try
            {
                // Bloqueia runs under the other session. Closing offline use from the test session
                // is then refused naming OPERADOR, and the lock stays with that user.
                Sucesso(Posta("Balancas/Bloqueia", id, sessaoDoOutro.SessionId));

                Falha(Posta("Balancas/EncerraPesagemOffline", id), "mesmo usuário que realizou o bloqueio: OPERADOR");
                Assert.Equal(outro.Id, banco.Le(r => r.Balancas.ConsultaBalanca(id)).IdUsuarioBloqueador);

                // Desbloqueia from the test session does release the lock and clears its time.
                Sucesso(Posta("Balancas/Desbloqueia", id));
                Assert.Null(banco.Le(r => r.Balancas.ConsultaBalanca(id)).DataEHoraDoBloqueio);
            }
            finally
            {
                // The extra session is removed even when an assertion above fails.
                SessionController.RemoveSession(sessaoDoOutro);
            }
        }

        [Fact]
        public void LoteGravadoConsultadoEExcluido()
        {
            var idItem = Item("SEMENTE DE MILHO");
            // Lot numbers are unique per item regardless of case: "l-01" is refused after "L-01",
            // and the message quotes the number as sent.
            var id = Posta("Lotes/SalvaLote", new LoteDeEstoqueDTO { IdItemDeEstoque = idItem, Numero = "L-01", Descricao = "Safra 25/26", DataDeValidade = new DateTime(2026, 12, 31) }).Dados<IdentificadorDTO>().Id;
            Falha(Posta("Lotes/SalvaLote", new LoteDeEstoqueDTO { IdItemDeEstoque = idItem, Numero = "l-01" }), "já tem o lote l-01");

            Assert.Equal(new[] { id }, Le("Lotes/LotesDoItem/" + Sessao + "/" + idItem).Dados<List<LoteDeEstoqueDTO>>().Select(l => l.Id));
            Assert.Equal("Safra 25/26", Le("Lotes/Lote/" + Sessao + "/" + id).Dados<LoteDeEstoqueDTO>().Descricao);
            // Lookup by number also ignores case. An unknown number returns null data rather than
            // a failure.
            Assert.Equal(id, Posta("Lotes/ConsultaLotePorNumero", new FiltroDeConsultaDeLoteDeEstoqueDTO { IdItemDeEstoque = idItem, NumeroDoLote = "l-01" }).Dados<LoteDeEstoqueDTO>().Id);
            Assert.Null(Posta("Lotes/ConsultaLotePorNumero", new FiltroDeConsultaDeLoteDeEstoqueDTO { IdItemDeEstoque = idItem, NumeroDoLote = "L-02" }).Dados<LoteDeEstoqueDTO>());

            // After the deletion the item has no lots.
            Sucesso(Posta("Lotes/ExcluiLote", id));
            Assert.Empty(Le("Lotes/LotesDoItem/" + Sessao + "/" + idItem).Dados<List<LoteDeEstoqueDTO>>());
        }

        [Fact]
        public void LoteInexistenteERecusado()
        {
            var idItem = Item("SEMENTE DE SOJA");

            // A nonzero Id for a lot that does not exist is refused as an update, and deleting
            // that id is refused the same way. The lot table stays empty.
            Falha(Posta("Lotes/SalvaLote", new LoteDeEstoqueDTO { Id = 99, IdItemDeEstoque = idItem, Numero = "L-99" }), "Lote não encontrado!");
            Falha(Posta("Lotes/ExcluiLote", 99), "Lote não encontrado!");
            Assert.Empty(banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<LoteDeEstoqueBO>().ToList()));
        }
    }
}
