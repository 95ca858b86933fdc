using BusinessObjects.service;
using DataAccess.Cache;
using DataAccess.Context;
using DataAccess.Reader;
using DataAccess.Repository;
using DataTransfer.DTO;
using DataTransfer.Proxy;
using Domain;
using Domain.Administracao;
using Domain.ContabilidadeGerencial;
using Domain.Estoques;
using Domain.Evento;
using Domain.Imobilizado;
using Infra.TypeExtension;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;

namespace VeldeVik.services
{
    /// <summary>
    /// WCF service for the inventory endpoints. Every method follows the same cycle: validate the
    /// session, WorkingUnit.Init, optionally StartTransaction, do the work, CommitTransaction, and
    /// always FinalizeWork in finally. Failures come back as ApiResponseDTO with IsSucesso = false
    /// and the exception message rather than as a fault. In most methods ValidateSession sits
    /// outside the try, so a session failure escapes as an exception and FinalizeWork never runs;
    /// that is consistent, because Init has not run either.
    /// </summary>
    public class EstoquesAPIService : IEstoquesAPIService
    {
        #region Relatório de controle de estoque

        public ApiResponseDTO ConsultaRelatorioDeEstoque(string sessionId, Stream inputStream)
        {
            // This call is outside the try, so an invalid session propagates to the WCF caller
            // instead of becoming an ApiResponseDTO with IsSucesso = false.
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o filtro da requisição
                var filtro = JsonConvert.DeserializeObject<FiltroDoRelatorioDeEstoqueDTO>(json);

                // consulta o relatório
                var relatorio = new RelatorioDeEstoqueReader().Consulta(filtro);

                // retorna o relatório no formato json
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(relatorio) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                // Runs on every path, including after the return inside the try, so the unit of
                // work opened by Init is always closed.
                WorkingUnit.FinalizeWork();
            }
        }

        #endregion

        #region Relatório de controle de estoque por item e local

        public ApiResponseDTO ConsultaRelatorioDeEstoquePorItemELocal(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o filtro da requisição
                var filtro = JsonConvert.DeserializeObject<FiltroDoRelatorioDeEstoquePorItemELocalDTO>(json);

                // consulta o relatório
                var relatorio = new RelatorioDeEstoquePorItemELocalReader().Consulta(filtro);

                // retorna o relatório no formato json
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(relatorio) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }
        #endregion

        #region Relatório de controle de estoque por local
        public ApiResponseDTO ConsultaRelatorioDeEstoquePorLocal(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o filtro da requisição
                var filtro = JsonConvert.DeserializeObject<FiltroDoRelatorioDeEstoqueDTO>(json);

                // consulta o relatório
                var relatorio = new RelatorioDeEstoquePorLocalReader().Consulta(filtro);

                // retorna o relatório no formato json
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(relatorio) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }
        #endregion

        #region Transferencia de estoque

        /// <summary>
        /// Saves a stock transfer and applies it to the stock cards of the source and destination
        /// locations. Id 0 creates a new transfer; any other Id edits an existing one, and a
        /// missing record is reported through the exception below.
        /// </summary>
        public ApiResponseDTO SalvaTransferenciaDeEstoque(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            // The cards are unlocked in the finally block, also when the request fails, but only
            // when this request locked them.
            var lockControl = new FichaDeEstoqueLockControl();
            var fichasBloqueadas = null as Tuple<List<int>, int, int?>;

            try
            {
                WorkingUnit.Init(sessionId);
                // Everything below runs in one transaction. If any step throws, nothing is
                // committed, including the removed movements and the updated cards.
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o DTO da requisição
                var dto = JsonConvert.DeserializeObject<TransferenciaDeEstoqueDTO>(json);

                // consulta a transferência a ser alterada ou cria uma nova
                var transferencia = (dto.Id == 0 ? new TransferenciaDeEstoqueBO() : repo.TransferenciasDeEstoque.Consulta(dto.Id)) ?? throw new Exception("Transferência não encontrada!");

                // The business object needs the repository before Atualiza and Valida, which may
                // consult other data through it.
                transferencia.Repositorio = repo;

                // atualiza a transferência
                transferencia.Atualiza(dto);

                // valida a transferência
                transferencia.Valida();

                // salva a transferência
                repo.TransferenciasDeEstoque.Salva(transferencia);
                // Submitting here gives a new transfer its database Id. The movement deletion, the
                // card update and the transaction log below all use transferencia.Id.
                repo.SubmitChanges();

                #region Valida saldos a partir de todos os movimentos removidos (caso esteja ocorrendo alteração)

                // Stays empty for a new transfer, so the balance validation below then has no
                // removed movements to check.
                var movimentosRemovidos = new List<MovimentoDeEstoqueBO>();

                // recupera os movimentos da transferência e os remove caso a transferência esteja sendo alterada
                if (dto.Id > 0)
                {
                    // The movements are captured before they are deleted so the balance validation
                    // can still see which items, locations and dates they touched.
                    movimentosRemovidos.AddRange(repo.MovimentosDeEstoque.ListaMovimentos("Transferência", transferencia.Id));

                    // exclui os movimentos da transferência
                    repo.MovimentosDeEstoque.ExcluiMovimentos("Transferência", transferencia.Id);
                    // The deletion must be submitted before balances are validated, otherwise the
                    // validation would still count the old movements.
                    repo.SubmitChanges();
                }

                // valida os saldos
                new SaldoDeEstoqueRepository().Valida(movimentosRemovidos);

                #endregion

                #region Obtém fichas dos locais de origem e destino

                // cria filtros para obtenção das fichas
                var idsLocais = new List<int> { transferencia.IdLocalDeOrigem, transferencia.IdLocalDeDestino };

                // Several requests can touch the same card. The lock key is the pair of locations
                // plus the item and the lot Id (the unlock below uses the same key), and if it cannot
                // be taken the whole request fails with a retry message.
                // bloqueia a ficha para alteração
                if (!lockControl.BloqueiaFichas(idsLocais, transferencia.IdItemDeEstoque, transferencia.Lote?.Id))
                    throw new Exception("Fichas de estoque em uso. Aguarde alguns segundos e tente novamente!");
                fichasBloqueadas = new Tuple<List<int>, int, int?>(idsLocais, transferencia.IdItemDeEstoque, transferencia.Lote?.Id);

                // recupera as fichas
                var fichas = repo.FichasDeEstoque.ListaFichas(idsLocais, transferencia.IdItemDeEstoque, transferencia.Lote?.Id, transferencia.DataReferencia.AddDays(1));

                // associa as fichas ao repositório para garantir que a alteração será contemplada
                repo.Associa(fichas);

                #endregion

                // transfere o estoque
                var eventos = transferencia.TransfereEstoque(fichas);

                // salva as fichas
                repo.FichasDeEstoque.SalvaFichas(fichas);
                // The cards are persisted before they are unlocked, so another request that takes
                // the lock afterwards reads the updated values.
                repo.SubmitChanges();

                // salva os eventos
                if (eventos.Any())
                {
                    // Events are saved only when the transfer produced any, which avoids an empty
                    // submit.
                    repo.Eventos.SalvaEventos(eventos);
                    repo.SubmitChanges();
                }

                // registra a transação
                var transacao = new TransacaoRealizadaService();
                // dto.Id is used instead of transferencia.Id because after the save above
                // transferencia.Id is never zero; only the request tells an insert from an edit.
                transacao.Salva(sessionId, "TRANSFERÊNCIA DE ESTOQUE", dto.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO", transferencia.Id);

                // The commit must come before the events are published, as the comment below
                // explains. If publishing fails after the commit, the data is already saved but
                // the client still gets IsSucesso = false.
                WorkingUnit.CommitTransaction();

                // publica o evento após o salvamento das fichas, caso contrário,
                // o usuário normalmente verá as fichas de antes do salvamento
                EventosService.IncluiEventos(WorkingUnit.GetDb().Connection.Database, eventos);

                // A transfer returns no data, unlike the other save endpoints, which return the
                // Identificador.
                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                // desbloqueia as fichas com a mesma chave do bloqueio (o Id do lote)
                if (fichasBloqueadas != null)
                    lockControl.DesbloqueiaFichas(fichasBloqueadas.Item1, fichasBloqueadas.Item2, fichasBloqueadas.Item3);

                WorkingUnit.FinalizeWork();
            }
        }

        #endregion

        #region Beneficiamentos

        /// <summary>
        /// Read-only listing filtered by a period. There is no transaction, so Init and
        /// FinalizeWork are the only unit-of-work calls.
        /// </summary>
        public ApiResponseDTO ListaBeneficiamentos(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // Newtonsoft returns null for a body of "null"; the reader then receives null.
                var dto = JsonConvert.DeserializeObject<BasicPeriodoDTO>(json);

                // consulta os beneficiamentos
                var beneficiamentos = new BeneficiamentosReader().ListaBeneficiamentos(dto);

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(beneficiamentos) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// The body is a bare JSON integer. Anything else makes DeserializeObject&lt;int&gt; throw,
        /// and the message goes back in the error response.
        /// </summary>
        public ApiResponseDTO ConsultaBeneficiamento(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                var id = JsonConvert.DeserializeObject<int>(json);

                // consulta o beneficiamento
                var beneficiamento = new BeneficiamentoReader().ConsultaBeneficiamento(id);

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(beneficiamento) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Saves a processing run. On edit, its old movements and its accounting entry are removed
        /// first and regenerated from the new data, all inside one transaction.
        /// </summary>
        public ApiResponseDTO SalvaBeneficiamento(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            // Created early but used only after the run is saved, once the stock keys are known.
            // The cards are unlocked in the finally block, also when the request fails, but only
            // when this request locked them.
            var lockControl = new FichaDeEstoqueLockControl();
            var fichasBloqueadas = null as List<FichaDeEstoqueBO.Chave>;

            try
            {
                WorkingUnit.Init(sessionId);
                // The deletions below are only safe because they share this transaction with the
                // regeneration. A failure anywhere rolls them back.
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o DTO da requisição
                var dto = JsonConvert.DeserializeObject<BeneficiamentoDTO>(json);

                #region Exclui lançamentos contábeis, onerações e movimentos caso seja alteração

                // exclui os movimentos do beneficiamento para a geração de novos movimentos
                if (dto.Id > 0)
                {
                    // On edit, the old movements go before the cards are recalculated, so the
                    // recalculation does not count them twice.
                    repo.MovimentosDeEstoque.ExcluiMovimentos("Beneficiamento", dto.Id);
                    repo.SubmitChanges();
                }

                // valida e exclui os lançamentos contábeis do beneficiamento
                if (dto.Id > 0)
                {
                    // The existing entry is validated before it is deleted. If Valida throws, the
                    // whole save aborts and the movement deletion above is rolled back with it.
                    var lancamento = repo.LancamentosContabeis.Consulta("Beneficiamento", dto.Id);

                    if (lancamento != null)
                    {
                        lancamento.Repositorio = repo;
                        // Here the full Valida is used, while the delete endpoints call only
                        // ValidaAnoAgricola.
                        lancamento.Valida();
                        repo.LancamentosContabeis.Exclui("Beneficiamento", dto.Id);
                        repo.SubmitChanges();
                    }
                }

                #endregion

                // consulta o beneficiamento a ser alterado ou cria um novo
                var beneficiamento = (dto.Id == 0 ? new BeneficiamentoBO() : repo.Beneficiamentos.ConsultaBeneficiamento(dto.Id)) ?? throw new Exception("Beneficiamento não encontrado!");
                // Must be set before Atualiza, which may resolve related records through the
                // repository.
                beneficiamento.Repositorio = repo;

                // atualiza o beneficiamento
                beneficiamento.Atualiza(dto);

                repo.Beneficiamentos.SalvaBeneficiamento(beneficiamento);
                // The run needs its Id before ChavesDeEstoque and the movements on the cards can
                // reference it.
                repo.SubmitChanges();

                #region Obtém fichas de todos os movimentos de origem e destino

                // recupera as chaves
                var chaves = beneficiamento.ChavesDeEstoque;

                // bloqueia as fichas para alteração
                if (!lockControl.BloqueiaFichas(chaves))
                    throw new Exception("Ficha(s) de estoque em uso. Aguarde alguns segundos e tente novamente!");
                fichasBloqueadas = chaves;

                // recupera as fichas
                var fichas = repo.FichasDeEstoque.ListaFichas(chaves, beneficiamento.Data);

                // associa as fichas ao repositório para garantir que a alteração será contemplada
                repo.Associa(fichas);

                #endregion

                // atualiza os estoques com base na composição dos produtos
                var eventos = beneficiamento.AtualizaEstoques(fichas);

                // salva as fichas
                repo.FichasDeEstoque.SalvaFichas(fichas);
                // The cards are written before the lock is released, so no other request can read
                // an intermediate state.
                repo.SubmitChanges();

                // contabiliza o beneficiamento
                var lancamentoContabil = beneficiamento.Contabiliza();
                // The new accounting entry is built from the run after the cards are updated, and
                // is saved in the same transaction.
                repo.LancamentosContabeis.Salva(lancamentoContabil);
                repo.SubmitChanges();

                // salva os eventos gerados
                if (eventos.Any())
                {
                    repo.Eventos.SalvaEventos(eventos);
                    repo.SubmitChanges();
                }

                // registra a transação
                var acao = dto.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO";
                var transacao = new TransacaoRealizadaService();
                // The log records the same Id that is returned below as part of the Identificador.
                transacao.Salva(sessionId, "BENEFICIAMENTO", acao, beneficiamento.Id);

                WorkingUnit.CommitTransaction();

                // publica o evento após o salvamento das fichas, caso contrário,
                // o usuário normalmente verá as fichas de antes do salvamento
                EventosService.IncluiEventos(WorkingUnit.GetDb().Connection.Database, eventos);

                // Returns the Identificador so the client can reference a newly created run.
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(beneficiamento.Identificador) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                // desbloqueia as fichas
                if (fichasBloqueadas != null)
                    lockControl.DesbloqueiaFichas(fichasBloqueadas);

                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Deletes a processing run together with its movements and accounting entry, then
        /// revalidates balances with the movements that were removed.
        /// </summary>
        public ApiResponseDTO ExcluiBeneficiamento(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // resgata o id do DTO da requisição
                var id = JsonConvert.DeserializeObject<int>(json);

                // recupera os movimentos do beneficiamento atual para permitir a validação dos saldos
                var movimentosGerados = new MovimentoDeEstoqueReader().Lista("Beneficiamento", id);

                // exclui os movimentos do beneficiamento
                repo.MovimentosDeEstoque.ExcluiMovimentos("Beneficiamento", id);
                // The deletion must be submitted before Valida, otherwise the balances would still
                // include these movements.
                repo.SubmitChanges();

                // exclui o beneficiamento
                repo.Beneficiamentos.ExcluiBeneficiamento(id);

                // atualiza os saldos de estoque
                repo.SaldosDeEstoque.Valida(movimentosGerados);

                // valida e exclui os lançamentos contábeis do beneficiamento
                var lancamento = repo.LancamentosContabeis.Consulta("Beneficiamento", id);

                if (lancamento != null)
                {
                    lancamento.Repositorio = repo;
                    // On delete only the agricultural year is checked, not the full Valida used
                    // when saving.
                    lancamento.ValidaAnoAgricola();
                    repo.LancamentosContabeis.Exclui("Beneficiamento", id);
                    repo.SubmitChanges();
                }

                // registra a transação
                var transacao = new TransacaoRealizadaService();
                // An exclusion is logged with the Id from the request, since the object is gone.
                transacao.Salva(sessionId, "BENEFICIAMENTO", "EXCLUSÃO", id);

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        #endregion

        #region Fabricações

        /// <summary>
        /// Read-only listing of manufacturing runs for a period; it has the same shape as
        /// ListaBeneficiamentos.
        /// </summary>
        public ApiResponseDTO ListaFabricacoes(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                var dto = JsonConvert.DeserializeObject<BasicPeriodoDTO>(json);

                // consulta as fabricações
                var fabricacoes = new FabricacoesReader().ListaFabricacoes(dto);

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(fabricacoes) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public ApiResponseDTO ConsultaFabricacao(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                var id = JsonConvert.DeserializeObject<int>(json);

                // consulta a fabricação
                var fabricacao = new FabricacaoReader().ConsultaFabricacao(id);

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(fabricacao) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Saves a manufacturing run. On edit, its old movements and accounting entry are replaced.
        /// Unlike the processing run, stock is checked through SaldosDeEstoque, and no card locks
        /// or events are used.
        /// </summary>
        public ApiResponseDTO SalvaFabricacao(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o DTO da requisição
                var dto = JsonConvert.DeserializeObject<FabricacaoDTO>(json);

                #region Recupera os movimentos removidos (caso esteja ocorrendo alteração)

                // This collects every movement whose balance must be rechecked: the removed ones
                // on edit and, further down, the generated ones.
                var movimentosRemovidos = new List<MovimentoDeEstoqueBO>();

                // recupera os movimentos da fabricação e os remove caso a fabricação esteja sendo alterada
                if (dto.Id > 0)
                {
                    var movimentos = repo.MovimentosDeEstoque.ListaMovimentos("Fabricação", dto.Id);

                    movimentosRemovidos.AddRange(movimentos);

                    // exclui os movimentos da fabricação
                    repo.MovimentosDeEstoque.ExcluiMovimentos("Fabricação", dto.Id);
                    // The old movements must be gone from the database before the new ones are
                    // created and the balances validated.
                    repo.SubmitChanges();
                }

                #endregion

                #region Exclui o lançamento contábil a ser alterado (caso esteja ocorrendo alteração)
                // valida e exclui o lançamento contábil
                if (dto.Id > 0)
                {
                    var lancamento = repo.LancamentosContabeis.Consulta("Fabricação", dto.Id);

                    if (lancamento != null)
                    {
                        lancamento.Repositorio = repo;
                        // A failing Valida aborts the edit, and the transaction also restores the
                        // movements deleted above.
                        lancamento.Valida();
                        repo.LancamentosContabeis.Exclui("Fabricação", dto.Id);
                        repo.SubmitChanges();
                    }
                }

                #endregion

                // consulta a fabricação a ser alterada ou cria uma nova
                var fabricacao = (dto.Id == 0 ? new FabricacaoBO() : repo.Fabricacoes.ConsultaFabricacao(dto.Id)) ?? throw new Exception("Fabricação não encontrada!");
                fabricacao.Repositorio = repo;

                // atualiza a fabricação
                fabricacao.Atualiza(dto);

                // salva a fabricação
                repo.Fabricacoes.SalvaFabricacao(fabricacao);
                // The run needs its Id before its movements are created, since they carry it as
                // their origin.
                repo.SubmitChanges();

                // Movements are generated only after the run is saved, so they carry its Id.
                var movimentosGerados = fabricacao.CriaMovimentosDeEstoque();

                repo.MovimentosDeEstoque.SalvaMovimentos(movimentosGerados);

                repo.SubmitChanges();

                // atualiza os saldos de estoque
                movimentosRemovidos.AddRange(movimentosGerados);
                // Validating removed and generated movements together covers every item and
                // location whose balance may have changed. For example, moving a run from location
                // A to B means both A and B are checked.
                repo.SaldosDeEstoque.Valida(movimentosRemovidos);

                // contabiliza
                var lancamentoContabil = fabricacao.Contabiliza(movimentosGerados);
                repo.LancamentosContabeis.Salva(lancamentoContabil);
                repo.SubmitChanges();

                // registra a transação
                var acao = dto.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO";
                var transacao = new TransacaoRealizadaService();
                transacao.Salva(sessionId, "FABRICAÇÃO", acao, fabricacao.Id);

                WorkingUnit.CommitTransaction();

                // Returns the Identificador, as the other save endpoints do.
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(fabricacao.Identificador) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Creates several manufacturing runs in one request and one transaction. It only ever
        /// inserts, so Ids in the DTOs are not used to look up existing runs.
        /// </summary>
        public ApiResponseDTO SalvaFabricacoes(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o DTO da requisição
                var fabricacoesDTO = JsonConvert.DeserializeObject<List<FabricacaoDTO>>(json);

                #region Salva as fabricações, os movimentos e os lançamentos contábeis

                var fabricacoes = new List<FabricacaoBO>();

                // A body of "null" makes this loop throw. An empty list saves nothing and returns
                // an empty identifier list.
                foreach (var fabricacaoDTO in fabricacoesDTO)
                {
                    // cria uma nova fabricação
                    var fabricacao = new FabricacaoBO();
                    fabricacao.Repositorio = repo;

                    // atualiza a fabricação
                    fabricacao.Atualiza(fabricacaoDTO);
                    fabricacoes.Add(fabricacao);
                }

                // salva a fabricação
                repo.Fabricacoes.SalvaFabricacoes(fabricacoes);
                // All runs are submitted together so each has its Id before its movements are
                // generated.
                repo.SubmitChanges();

                var movimentos = new List<MovimentoDeEstoqueBO>();

                foreach (var fabricacao in fabricacoes)
                {
                    movimentos.AddRange(fabricacao.CriaMovimentosDeEstoque());
                }

                repo.MovimentosDeEstoque.SalvaMovimentos(movimentos);
                // The movements are submitted before Valida so the validation sees them in the
                // database.
                repo.SubmitChanges();

                // Balances are validated once for the whole batch. A single failing item rolls
                // back every run in the request.
                repo.SaldosDeEstoque.Valida(movimentos);

                var lancamentosContabeis = new List<LancamentoContabilBO>();

                // Groups the movements by IdOrigem, which holds the run Id assigned at the submit
                // above. If the movements of one run were spread across several runs, each entry
                // would be built from the wrong set.
                var movimentosPorFabricacao = movimentos.ToLookup(m => m.IdOrigem);

                foreach (var fabricacao in fabricacoes)
                {
                    // ILookup returns an empty sequence for a run with no movements, so
                    // Contabiliza then receives no movements instead of throwing.
                    var movimentosDaFabricacao = movimentosPorFabricacao[fabricacao.Id];

                    var lancamentoContabil = fabricacao.Contabiliza(movimentosDaFabricacao);

                    lancamentosContabeis.Add(lancamentoContabil);
                }

                // All entries are saved with a single call and a single submit.
                repo.LancamentosContabeis.Salva(lancamentosContabeis);
                repo.SubmitChanges();

                #endregion

                var transacao = new TransacaoRealizadaService();
                // One log call covers every run Id in the batch, always as an insertion.
                transacao.Salva(sessionId, "FABRICAÇÃO", "INCLUSÃO", fabricacoes.Select(f => f.Id));

                WorkingUnit.CommitTransaction();

                // The Identificadores come back in the same order as the DTOs in the request.
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(fabricacoes.Select(f => f.Identificador)) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public ApiResponseDTO ExcluiFabricacao(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // resgata o id do DTO da requisição
                var id = JsonConvert.DeserializeObject<int>(json);

                var movimentos = new MovimentoDeEstoqueReader().Lista("Fabricação", id);

                // exclui os movimentos da fabricação
                repo.MovimentosDeEstoque.ExcluiMovimentos("Fabricação", id);
                repo.SubmitChanges();

                // exclui a fabricação
                repo.Fabricacoes.ExcluiFabricacao(id);

                // atualiza os saldos de estoque
                repo.SaldosDeEstoque.Valida(movimentos);

                // valida e exclui o lançamento contábil
                var lancamento = repo.LancamentosContabeis.Consulta("Fabricação", id);

                if (lancamento != null)
                {
                    lancamento.Repositorio = repo;
                    lancamento.ValidaAnoAgricola();
                    repo.LancamentosContabeis.Exclui("Fabricação", id);
                    repo.SubmitChanges();
                }

                // registra a transação
                var transacao = new TransacaoRealizadaService();
                transacao.Salva(sessionId, "FABRICAÇÃO", "EXCLUSÃO", id);

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        #endregion

        #region Requisições de materiais

        public ApiResponseDTO ListaRequisicoesDeMateriais(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // A transaction is opened for a read-only query; it commits after the listing and
                // holds no changes.
                WorkingUnit.StartTransaction();

                var json = new StreamReader(inputStream).ReadToEnd();

                var filtro = JsonConvert.DeserializeObject<FiltroDeRequisicoesDeMateriaisDTO>(json);

                // consulta as requisições de materiais
                var requisicoes = new RequisicaoDeMaterialReader().ListaRequisicoes(filtro);

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(requisicoes) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Saves a material request. When the system parameter requires it, hour-meter readings are
        /// validated first, and GTINs marked for association are written to the stock items.
        /// </summary>
        public ApiResponseDTO SalvaRequisicaoDeMaterial(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o DTO da requisição
                var dto = JsonConvert.DeserializeObject<RequisicaoDeMaterialDTO>(json);

                #region Valida horímetros de itens de manutenções de ativos fixos

                // Hour-meter validation runs only when the parameter is on and the request has
                // maintenance entries for fixed assets.
                if (repo.ParametrosDeSistema.ValorDeParametroAsBool("HORIMETRO_OBRIGATORIO_MANUTENCOES") && dto.ManutencoesDeAtivoFixo.Any())
                {
                    var manutencoes = dto.ManutencoesDeAtivoFixo;
                    // .Value throws when a maintenance entry has no fixed-asset item, and the
                    // request then fails with that message.
                    var idsDoItens = manutencoes.Select(m => m.IdItemDeImobilizado.Value).Distinct().ToList();
                    var historicos = new HistoricoDeHorimetroOdometroRepository().ListaHistoricos(idsDoItens).ToDictionary(h => h.Item.Id);

                    foreach (var manutencao in manutencoes)
                    {
                        // Assets without any hour-meter history are skipped, so their first
                        // reading is accepted without comparison.
                        if (!historicos.ContainsKey(manutencao.IdItemDeImobilizado.Value))
                            continue;

                        // Each reading is checked against the asset history as of the request
                        // issue date. Validation happens before anything is saved, so a rejected
                        // reading changes nothing.
                        historicos[manutencao.IdItemDeImobilizado.Value].Valida(dto.DataDeEmissao, manutencao.LeituraHorimetro);
                    }
                }

                #endregion

                // consulta a requisição a ser alterada ou cria uma nova
                var requisicao = (dto.Id == 0 ? new RequisicaoDeMaterialBO() : repo.RequisicoesDeMateriais.ConsultaRequisicao(dto.Id)) ?? throw new Exception("Requisição não encontrada!");
                // The repository must be attached before Atualiza, which may load related records.
                requisicao.Repositorio = repo;

                // atualiza a requisição
                requisicao.Atualiza(dto);

                // salva a requisição
                repo.RequisicoesDeMateriais.SalvaRequisicao(requisicao);
                // Submitting here gives a new request its Id, which the log and the returned
                // Identificador use; INCLUSÃO/ALTERAÇÃO is told from dto.Id, as received.
                repo.SubmitChanges();

                #region Associa os GTINs informados aos itens de estoque

                // Only items that carry a non-empty GTIN and have IsAssociarGtin set are updated.
                var itemDTOComGtin = dto.Itens.Where(i => !string.IsNullOrEmpty(i.Gtin) && i.IsAssociarGtin).ToList();
                if (itemDTOComGtin.Any())
                {
                    foreach (var itemDTO in itemDTOComGtin)
                    {
                        var itemBo = repo.ItensDeEstoque.Consulta(itemDTO.IdItemDeEstoque);
                        if (itemBo == null)
                        {
                            // Item Ids that no longer exist are ignored instead of failing the
                            // request.
                            continue;
                        }
                        itemBo.GTIN = itemDTO.Gtin;
                        repo.ItensDeEstoque.Salva(itemBo);
                    }

                    // All GTIN changes go in one submit after the loop.
                    repo.SubmitChanges();

                    // The GTIN changed stored items, so the cache for this database is discarded
                    // to keep later reads from using the old values. The whole cache for the
                    // database is dropped, not just the items.
                    CacheProvider.RemoveCache(WorkingUnit.GetDb().Connection.Database);
                }

                #endregion

                // registra a transação
                var acao = dto.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO";
                var transacao = new TransacaoRealizadaService();
                // The log entry is written before the commit, so it is rolled back if the commit
                // fails.
                transacao.Salva(sessionId, "REQUISIÇÕES DE MATERIAIS", acao, requisicao.Id);

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(requisicao.Identificador) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Issues material against an existing request by generating outbound stock movements and
        /// their accounting entries.
        /// </summary>
        public ApiResponseDTO SalvaRetiradaDeMaterial(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o DTO da requisição
                var dto = JsonConvert.DeserializeObject<RetiradaDeMaterialDTO>(json);

                // consulta a requisição
                var requisicao = repo.RequisicoesDeMateriais.ConsultaRequisicao(dto.IdRequisicaoDeMaterial) ?? throw new Exception($"Requisição {dto.IdRequisicaoDeMaterial} não encontrada!");
                // The repository must be attached before the movements are generated, since they
                // may read related data.
                requisicao.Repositorio = repo;

                // Requests linked to a cancelled service order cannot issue material. The check
                // runs before any movement is generated.
                if (requisicao.Ordens.Where(o => o.OrdemDeServico.Situacao == "Cancelada").Any())
                    throw new Exception("Operação não permitida para requisições relacionadas a ordens canceladas!");

                // Closed service orders block the operation in the same way.
                if (requisicao.Ordens.Where(o => o.OrdemDeServico.Situacao == "Encerrada").Any())
                    throw new Exception("Operação não permitida para requisições relacionadas a ordens encerradas!");

                ///////////////////////////////////////////
                // movimentos de baixa de estoque
                ///////////////////////////////////////////

                // gera as baixas de estoque
                var movimentos = requisicao.GeraBaixasDeEstoque(dto);
                // Movements are persisted before Valida so the balance check includes the new
                // outbound quantities.
                repo.MovimentosDeEstoque.SalvaMovimentos(movimentos);
                repo.SubmitChanges();

                // atualiza os saldos de estoque
                repo.SaldosDeEstoque.Valida(movimentos);

                #region Lançamentos contábeis das baixas de estoque

                // Entries are built from the saved movements, so they match what was actually
                // issued.
                var lancamentosContabeis = requisicao.ContabilizaBaixasDeEstoque(dto, movimentos);

                repo.LancamentosContabeis.Salva(lancamentosContabeis);
                repo.SubmitChanges();

                #endregion

                ///////////////////////////////////////////

                // registra a transação
                var transacao = new TransacaoRealizadaService();
                // One Id is logged per movement, so a request issued in several lines appears
                // repeated in the log.
                transacao.Salva(sessionId, "REQUISIÇÕES DE MATERIAIS", "RETIRADA", movimentos.Select(m => m.IdOrigem).ToArray());

                // A second log entry records the created accounting entries under their own area.
                transacao.Salva(sessionId, "LANÇAMENTOS CONTÁBEIS", "INCLUSÃO", lancamentosContabeis.Select(l => l.Id).ToArray());

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Returns material to stock against an existing request, generating inbound movements and
        /// their accounting entries. It applies the same blocks for cancelled or closed orders as
        /// the issue endpoint.
        /// </summary>
        public ApiResponseDTO SalvaDevolucaoDeMaterial(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o DTO da requisição
                var dto = JsonConvert.DeserializeObject<DevolucaoDeMaterialDTO>(json);

                // consulta a requisição
                var requisicao = (repo.RequisicoesDeMateriais.ConsultaRequisicao(dto.IdRequisicaoDeMaterial)) ?? throw new Exception($"Requisição {dto.IdRequisicaoDeMaterial} não encontrada!");
                // The repository must be attached before GeraEntradasEmEstoque, which may read
                // related data.
                requisicao.Repositorio = repo;

                // Checked before any movement exists, so a blocked request changes nothing.
                if (requisicao.Ordens.Where(o => o.OrdemDeServico.Situacao == "Cancelada").Any())
                    throw new Exception("Operação não permitida para requisições relacionadas a ordens canceladas!");

                if (requisicao.Ordens.Where(o => o.OrdemDeServico.Situacao == "Encerrada").Any())
                    throw new Exception("Operação não permitida para requisições relacionadas a ordens encerradas!");

                ///////////////////////////////////////////
                // Movimentos de entrada de estoque
                ///////////////////////////////////////////

                // gera as entradas em estoque
                var movimentos = requisicao.GeraEntradasEmEstoque(dto);

                // The movements are submitted first so the accounting entries below can reference
                // their Ids.
                repo.MovimentosDeEstoque.SalvaMovimentos(movimentos);
                repo.SubmitChanges();

                // atualiza os saldos de estoque: revaloriza as saídas posteriores à devolução
                repo.SaldosDeEstoque.Valida(movimentos);

                #region Lançamentos contábeis das entradas de estoque

                var lancamentosContabeis = requisicao.ContabilizaEntradasEmEstoque(dto, movimentos);

                repo.LancamentosContabeis.Salva(lancamentosContabeis);
                repo.SubmitChanges();
                #endregion

                ///////////////////////////////////////////

                // registra a transação
                var transacao = new TransacaoRealizadaService();
                // As with the issue endpoint, the origin Id is logged once per generated movement.
                transacao.Salva(sessionId, "REQUISIÇÕES DE MATERIAIS", "DEVOLUÇÃO", movimentos.Select(m => m.IdOrigem).ToArray());

                transacao.Salva(sessionId, "LANÇAMENTOS CONTÁBEIS", "INCLUSÃO", lancamentosContabeis.Select(l => l.Id).ToArray());

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }
        #endregion

        #region Item de estoque

        /// <summary>
        /// idTipo comes from the URL as text, and the ToInt extension converts it. ValidateSession
        /// sits inside the try here, so an invalid session comes back as an error response.
        /// </summary>
        public ApiResponseDTO ListaItensDeEstoqueDoTipo(string sessionId, string idTipo)
        {
            try
            {
                // valida a sessão
                SessionController.ValidateSession(sessionId);

                // inicializa o banco deg dados
                WorkingUnit.Init(sessionId);

                // consulta os itens de estoque do tipo filtrado
                var itens = new ItemDeEstoqueReader().ListaItensDoTipo(idTipo.ToInt());

                // retona os itens no formato json
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(itens) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public ApiResponseDTO ListaProdutosNaoAgricolas(string sessionId)
        {
            try
            {
                // valida a sessão
                SessionController.ValidateSession(sessionId);

                // inicializa o banco deg dados
                WorkingUnit.Init(sessionId);

                // consulta os produtos não agrícolas
                var itens = new ItemDeEstoqueReader().ListaProdutosNaoAgricolas();

                // retona os itens no formato json
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(itens) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Saves a stock item either directly or, when HABILITAR_PROCESSO_CADASTRO_ITENS_ESTOQUE is
        /// on, by opening an approval process that holds the requested data until it is approved.
        /// </summary>
        public ApiResponseDTO SalvaItemDeEstoque(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o DTO da requisição
                var dto = JsonConvert.DeserializeObject<ItemDeEstoqueDTO>(json);

                // consulta o item a ser alterado ou cria um novo
                var item = (dto.Id == 0 ? new ItemDeEstoqueBO() : repo.ItensDeEstoque.ConsultaSemUsarCache(dto.Id)) ?? throw new Exception("Item não encontrado!");

                item.Repositorio = repo;

                // With the parameter off, the item is saved immediately through the shared
                // service.
                if (!repo.ParametrosDeSistema.ValorDeParametroAsBool("HABILITAR_PROCESSO_CADASTRO_ITENS_ESTOQUE"))
                {
                    new ItemDeEstoqueService().SalvaItemDeEstoque(dto, item, sessionId);
                }
                else
                {
                    // Only one pending process is allowed per existing item. New items have no Id
                    // yet, so they are never checked for duplicates.
                    if (dto.Id > 0 && repo.Processos.ConsultaProcessoPendente("ItemDeEstoque", item.Id) != null)
                        throw new Exception("Já existe um processo de cadastro pendente para este item de estoque!");

                    // The event author is the user of the current session.
                    var usuario = repo.Usuarios.ConsultaUsuarioDaSessao();

                    // The current state of an existing item is kept as DadosOriginais so the
                    // approval can compare before and after. New items have none.
                    var consultaItem = item.Id > 0 ? new ItemDeEstoqueReader().ConsultaItem(item.Id) : null;

                    // cria o processo e registra o evento
                    var processo = new ProcessoBO { Id = repo.Processos.ProximoIdDeProcesso(), Origem = "ItemDeEstoque", IdOrigem = item.Id == 0 ? (int?)null : item.Id, Operacao = dto.Id == 0 ? "Inclusão" : "Alteração", Situacao = "Pendente", Repositorio = repo,
                        DadosOriginais = consultaItem == null ? null : JsonConvert.SerializeObject(consultaItem)};
                    // The first event stores the full request DTO as Dados. When the process is
                    // approved without new data, this event is what gets applied.
                    processo.AdicionaEvento(new ProcessoBO.EventoBO { Id = repo.Processos.ProximoIdDeEvento(), IdProcesso = processo.Id, Dados = JsonConvert.SerializeObject(dto), DataEHora = DateTime.Now, IdUsuario = usuario.Id, Repositorio = repo });
                    // Only the process is saved on this path; the item itself stays unchanged
                    // until approval.
                    repo.Processos.SalvaProcesso(processo);

                    repo.SubmitChanges();
                }

                // The commit happens before the item is re-read below, so the read sees the
                // committed state.
                WorkingUnit.CommitTransaction();

                // When item.Id is still 0, the item was not persisted, so the request DTO is
                // echoed back. Otherwise the stored item is returned as now read.
                dto = item.Id == 0 ? dto : new ItemDeEstoqueReader().ConsultaItem(item.Id);
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(dto) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                // remove o cache de itens de estoque
                CacheProvider.RecuperaCache(WorkingUnit.DatabaseName).ItensDeEstoque = null;

                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Deletes a stock item by Id. The cache is cleared in finally regardless of the outcome.
        /// </summary>
        public ApiResponseDTO ExcluiItemDeEstoque(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // resgata o id do DTO da requisição
                var id = JsonConvert.DeserializeObject<int>(json);

                // Any rule against deleting the item is left to Exclui and SubmitChanges. An
                // exception from either becomes an error response.
                repo.ItensDeEstoque.Exclui(id);
                repo.SubmitChanges();

                // registra a transação
                var transacao = new TransacaoRealizadaService();
                transacao.Salva(sessionId, "ITENS DE ESTOQUE", "EXCLUSÃO", id);

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                // remove o cache de itens de estoque
                CacheProvider.RecuperaCache(WorkingUnit.DatabaseName).ItensDeEstoque = null;

                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// The body is the bare supplier Id, and the result lists that supplier's equivalences.
        /// </summary>
        public ApiResponseDTO ListaEquivalenciasDoFornecedor(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                var idFornecedor = JsonConvert.DeserializeObject<int>(json);

                var equivalencias = new EquivalenciasFornecedorReader().ListaEquivalencias(idFornecedor);

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(equivalencias) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Upserts a supplier equivalence. The key is the supplier, class and value; with no match,
        /// a new one is created.
        /// </summary>
        public ApiResponseDTO SalvaEquivalenciaDeFornecedor(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o DTO da requisição
                var dto = JsonConvert.DeserializeObject<EquivalenciasFornecedorDTO.Item>(json);

                // consulta a equivalência a ser alterada ou cria uma nova
                var equivalencia = repo.EquivalenciasFornecedores.ConsultaEquivalencia(dto.IdFornecedor, dto.Classe, dto.Valor) ?? new EquivalenciaFornecedorBO();
                equivalencia.Repositorio = repo;

                // atualiza o objeto do negócio
                equivalencia.Atualiza(dto);

                // salva os dados
                repo.EquivalenciasFornecedores.SalvaEquivalencia(equivalencia);
                repo.SubmitChanges();

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                // remove o cache de itens de estoque
                CacheProvider.RecuperaCache(WorkingUnit.DatabaseName).ItensDeEstoque = null;

                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Returns the last non-zero average cost of one item at one location, looking back a
        /// configurable number of days.
        /// </summary>
        public ApiResponseDTO ConsultaCustoMedio(string sessionId, string idLocalDeArmazenagem, string idItemDeEstoque)
        {
            try
            {
                // valida a sessão
                SessionController.ValidateSession(sessionId);

                // inicializa o banco deg dados
                WorkingUnit.Init(sessionId);

                var repo = new Repositorio();
                var dias = repo.ParametrosDeSistema.ValorDeParametroAsInt("DIAS_PESQUISA_CUSTO_MEDIO");
                // A value of 0 (an unset parameter) or more than 730 falls back to 90 days. For
                // example, 1000 becomes 90, and 365 stays 365.
                if (dias == 0 || dias > 730)
                {
                    dias = 90;
                }

                // subtrai a quantidade de dias para que o custo médio seja diferente de 0
                var data = DateTime.Today.AddDays(-1 * dias);

                // prepara o filtro
                var idsItens = new List<int> { idItemDeEstoque.ToInt() };

                // consulta as fichas
                var ficha = repo.FichasDeEstoque.ListaFichas(idLocalDeArmazenagem.ToInt(), idsItens, data).First();
                // NumeroDoLote is null for cards without a lot.
                var custoMedio = new CustoMedioDeEstoqueDTO { CustoMedio = ficha.UltimoCustoMedioDiferenteDeZero, IdItemDeEstoque = ficha.IdItemDeEstoque, IdLocalDeArmazenagem = ficha.IdLocalDeArmazenagem, NumeroDoLote = ficha.Lote?.Numero };

                // retona os itens no formato json
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(custoMedio) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        #endregion

        #region Unidade de medida
        /// <summary>
        /// Lists all units of measure. ValidateSession is inside the try, so a session failure
        /// becomes an error response.
        /// </summary>
        public ApiResponseDTO ListaUnidadesDeMedida(string sessionId)
        {
            try
            {
                // valida a sessão
                SessionController.ValidateSession(sessionId);

                // inicializa o banco dados
                WorkingUnit.Init(sessionId);

                // consulta as unidades
                var itens = new UnidadeDeMedidaReader().ListaUnidades();

                // retona os itens no formato json
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(itens) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Saves a unit of measure, then clears the unit cache after the commit and the item cache
        /// in finally.
        /// </summary>
        public ApiResponseDTO SalvaUnidadeDeMedida(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o DTO da requisição
                var dto = JsonConvert.DeserializeObject<UnidadeDeMedidaDTO>(json);

                // consulta a unidade a ser alterada ou cria uma nova
                var unidade = (dto.Id == 0 ? new UnidadeDeMedidaBO() : repo.UnidadesDeMedida.ConsultaUnidadeSemUsarCache(dto.Id)) ?? throw new Exception("Unidade não encontrada!");
                // A unit loaded from the repository may already carry one; only a new unit
                // receives this request's repository.
                unidade.Repositorio = unidade.Repositorio ?? repo;

                // atualiza a unidade
                unidade.Atualiza(dto);

                repo.UnidadesDeMedida.SalvaUnidade(unidade);
                // The submit assigns the Id used in the log and in the Identificador.
                repo.SubmitChanges();

                // registra a transação
                var acao = dto.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO";
                var transacao = new TransacaoRealizadaService();
                transacao.Salva(sessionId, "UNIDADES DE MEDIDA", acao, unidade.Id);

                WorkingUnit.CommitTransaction();

                // remove o cache de unidades da sessão
                CacheProvider.RecuperaCache(WorkingUnit.DatabaseName).UnidadesDeMedida = null;

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(unidade.Identificador) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                // remove o cache de itens de estoque
                CacheProvider.RecuperaCache(WorkingUnit.DatabaseName).ItensDeEstoque = null;

                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Deletes a unit of measure. It follows the same cache rules as the save endpoint.
        /// </summary>
        public ApiResponseDTO ExcluiUnidadeDeMedida(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // resgata o id do DTO da requisição
                var id = JsonConvert.DeserializeObject<int>(json);

                // Rules against deleting a unit still in use are left to ExcluiUnidade and
                // SubmitChanges.
                repo.UnidadesDeMedida.ExcluiUnidade(id);
                repo.SubmitChanges();

                // registra a transação
                var transacao = new TransacaoRealizadaService();
                transacao.Salva(sessionId, "UNIDADES DE MEDIDA", "EXCLUSÃO", id);

                WorkingUnit.CommitTransaction();

                // remove o cache de unidades da sessão
                CacheProvider.RecuperaCache(WorkingUnit.DatabaseName).UnidadesDeMedida = null;

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                // remove o cache de itens de estoque
                CacheProvider.RecuperaCache(WorkingUnit.DatabaseName).ItensDeEstoque = null;

                WorkingUnit.FinalizeWork();
            }
        }
        #endregion

        #region Ajustes de estoque

        /// <summary>
        /// idAjuste is the Id of the stock movement that represents the adjustment.
        /// </summary>
        public ApiResponseDTO ConsultaAjusteDeEstoque(string sessionId, string idAjuste)
        {
            try
            {
                // valida a sessão
                SessionController.ValidateSession(sessionId);

                // inicializa o banco deg dados
                WorkingUnit.Init(sessionId);

                // consulta o ajuste de estoque
                var ajuste = new AjusteDeEstoqueReader().Consulta((idAjuste.ToInt()));

                // retona o ajuste no formato json
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(ajuste) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Saves a stock adjustment as a single stock movement plus its accounting entry, with the
        /// balances validated between the two.
        /// </summary>
        public ApiResponseDTO SalvaAjusteDeEstoque(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o DTO da requisição
                var dto = JsonConvert.DeserializeObject<AjusteDeEstoqueDTO>(json);

                // The adjustment Id is the movement Id. Id 0 creates a new movement.
                var movimento = (dto.Id == 0 ? new MovimentoDeEstoqueBO() : repo.MovimentosDeEstoque.Consulta(dto.Id)) ?? throw new Exception("Ajuste não encontrado!");
                // A movement loaded from the repository keeps the repository it came with.
                movimento.Repositorio = movimento.Repositorio ?? repo;
                movimento.Atualiza(dto);
                repo.MovimentosDeEstoque.SalvaMovimento(movimento);
                // The movement must be in the database with its Id before the balance check and
                // before the entry links to it.
                repo.SubmitChanges();

                // If the new quantity leaves the balance invalid, the exception rolls back the
                // movement and no entry is written.
                repo.SaldosDeEstoque.Valida(movimento);

                // The accounting entry has its own Id. A new adjustment sends 0 and receives a new
                // entry.
                var lancamento = (dto.LancamentoContabil.Id == 0 ? new LancamentoContabilBO() : repo.LancamentosContabeis.Consulta(dto.LancamentoContabil.Id)) ?? throw new Exception("Lançamento não encontrado!");

                lancamento.Repositorio = repo;
                lancamento.Atualiza(dto.LancamentoContabil);
                // Links the entry to the movement, which has an Id only after the submit above.
                lancamento.IdOrigem = movimento.Id;
                // Validated after IdOrigem is set, so the validation sees the link to the
                // movement.
                lancamento.Valida();

                repo.LancamentosContabeis.Salva(lancamento);
                repo.SubmitChanges();

                // registra a transação
                var acao = dto.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO";
                var transacao = new TransacaoRealizadaService();
                transacao.Salva(sessionId, "AJUSTE DE ESTOQUE", acao, movimento.Id);

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                // remove o cache de itens de estoque
                CacheProvider.RecuperaCache(WorkingUnit.DatabaseName).ItensDeEstoque = null;

                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Deletes a stock adjustment, meaning its movement and its accounting entry, then
        /// revalidates the balances.
        /// </summary>
        public ApiResponseDTO ExcluiAjusteDeEstoque(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // resgata o id do DTO da requisição
                var idAjuste = JsonConvert.DeserializeObject<int>(json);

                var movimento = repo.MovimentosDeEstoque.Consulta(idAjuste) ?? throw new Exception("Movimento de estoque não encontrado!");

                movimento.Repositorio = repo;

                // Guards against this endpoint deleting movements that belong to transfers, runs
                // or requests, since those must go through their own endpoints.
                if (movimento.Origem != "Ajuste")
                    throw new Exception("O movimento informado não é um ajuste!");

                // The deletion takes effect at the submit below, together with the entry removal.
                repo.MovimentosDeEstoque.ExcluiMovimento(idAjuste);

                // valida e exclui o lançamento contábil
                var lancamento = repo.LancamentosContabeis.Consulta("MovimentoDeEstoque", idAjuste);
                if (lancamento != null)
                {
                    lancamento.Repositorio = repo;
                    // Only the agricultural year is checked before the entry is removed.
                    lancamento.ValidaAnoAgricola();
                    repo.LancamentosContabeis.Exclui("MovimentoDeEstoque", idAjuste);
                    repo.SubmitChanges();
                }

                repo.SubmitChanges();

                // The balances are validated after the movement is gone. The movement object was
                // loaded earlier, so it still carries the item, location and date to check.
                repo.SaldosDeEstoque.Valida(movimento);

                // registra a transação
                var transacao = new TransacaoRealizadaService();
                transacao.Salva(sessionId, "AJUSTE DE ESTOQUE", "EXCLUSÃO", idAjuste);

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                // remove o cache de itens de estoque
                CacheProvider.RecuperaCache(WorkingUnit.DatabaseName).ItensDeEstoque = null;

                WorkingUnit.FinalizeWork();
            }
        }

        #endregion

        #region Balança

        /// <summary>
        /// Saves a weighing scale. The item cache is cleared in finally.
        /// </summary>
        public ApiResponseDTO SalvaBalanca(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o DTO da requisição
                var dto = JsonConvert.DeserializeObject<BalancaDTO>(json);

                // consulta a balança a ser alterada ou cria uma nova
                var balanca = (dto.Id == 0 ? new BalancaBO() : repo.Balancas.ConsultaBalanca(dto.Id)) ?? throw new Exception("Balança não encontrada!");
                balanca.Repositorio = repo;

                // atualiza a balança
                balanca.Atualiza(dto);

                repo.Balancas.SalvaBalanca(balanca);
                repo.SubmitChanges();

                // registra a transação
                var acao = dto.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO";
                var transacao = new TransacaoRealizadaService();
                transacao.Salva(sessionId, "BALANÇAS", acao, balanca.Id);

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(balanca.Identificador) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                // remove o cache de itens de estoque
                CacheProvider.RecuperaCache(WorkingUnit.DatabaseName).ItensDeEstoque = null;

                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Marks the scale as blocked by the session user, with the current time.
        /// </summary>
        public ApiResponseDTO BloqueiaBalanca(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o id da balança
                var idBalanca = JsonConvert.DeserializeObject<int>(json);

                // consulta a balança
                var balanca = repo.Balancas.ConsultaBalanca(idBalanca) ?? throw new Exception("Balança não encontrada!");
                balanca.Repositorio = repo;

                // The blocking user comes from the session, not from the request body.
                var usuario = SessionController.GetSession(sessionId).Usuario;

                // Any existing block is overwritten, because there is no check of whether the
                // scale is already blocked.
                balanca.DataEHoraDoBloqueio = DateTime.Now;
                balanca.IdUsuarioBloqueador = usuario.Id;

                repo.Balancas.SalvaBalanca(balanca);

                repo.SubmitChanges();

                // registra a transação
                var transacao = new TransacaoRealizadaService();
                transacao.Salva(sessionId, "BALANÇAS", "BLOQUEIO", idBalanca);

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                // remove o cache de itens de estoque
                CacheProvider.RecuperaCache(WorkingUnit.DatabaseName).ItensDeEstoque = null;

                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Clears the block regardless of who set it. EncerraPesagemOffline is the variant
        /// restricted to the same user.
        /// </summary>
        public ApiResponseDTO DesbloqueiaBalanca(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o id da balança
                var idBalanca = JsonConvert.DeserializeObject<int>(json);

                // consulta a balança
                var balanca = repo.Balancas.ConsultaBalanca(idBalanca) ?? throw new Exception("Balança não encontrada!");
                balanca.Repositorio = repo;

                balanca.DataEHoraDoBloqueio = null;
                balanca.IdUsuarioBloqueador = null;

                repo.Balancas.SalvaBalanca(balanca);

                repo.SubmitChanges();

                // registra a transação
                var transacao = new TransacaoRealizadaService();
                transacao.Salva(sessionId, "BALANÇAS", "DESBLOQUEIO", idBalanca);

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                // remove o cache de itens de estoque
                CacheProvider.RecuperaCache(WorkingUnit.DatabaseName).ItensDeEstoque = null;

                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Ends offline weighing: releases a scale blocked for offline use, and only the user who
        /// blocked it may do so.
        /// </summary>
        public ApiResponseDTO EncerraPesagemOffline(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o id da balança
                var idBalanca = JsonConvert.DeserializeObject<int>(json);

                // consulta a balança
                var balanca = repo.Balancas.ConsultaBalanca(idBalanca) ?? throw new Exception("Balança não encontrada!");
                balanca.Repositorio = repo;

                // A scale without a blocking user is not in offline use, so there is nothing to
                // close.
                if (!balanca.IdUsuarioBloqueador.HasValue)
                    throw new Exception("A balança não está sendo utilizada offline!");

                // Compares the session user with the stored blocker. The name in the message comes
                // from the UsuarioBloqueador navigation property and is empty when that is null.
                if (SessionController.GetSession(sessionId).Usuario.Id != balanca.IdUsuarioBloqueador)
                    throw new Exception("A balança deve ser desbloqueada pelo mesmo usuário que realizou o bloqueio: " + balanca.UsuarioBloqueador?.Nome);

                balanca.DataEHoraDoBloqueio = null;
                balanca.IdUsuarioBloqueador = null;

                repo.Balancas.SalvaBalanca(balanca);

                repo.SubmitChanges();

                // registra a transação
                var transacao = new TransacaoRealizadaService();
                transacao.Salva(sessionId, "PESAGENS", "ENCERRAMENTO", idBalanca);

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                // remove o cache de itens de estoque
                CacheProvider.RecuperaCache(WorkingUnit.DatabaseName).ItensDeEstoque = null;

                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Downloads the weighings in a date range for offline use and blocks the scale for the
        /// session user in the same transaction.
        /// </summary>
        public ApiResponseDTO ListaPesagensParaUsoOffline(string sessionId, string idBalanca, string dataInicial, string dataFinal)
        {
            try
            {
                // valida a sessão
                SessionController.ValidateSession(sessionId);

                // inicializa o banco deg dados
                WorkingUnit.Init(sessionId);
                // The transaction covers the block written below. If saving the block fails, the
                // weighings are not returned either.
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                var balanca = repo.Balancas.ConsultaBalanca(idBalanca.ToInt()) ?? throw new Exception("Balança não encontrada!");
                balanca.Repositorio = repo;

                // A scale already blocked by anyone, including the same user, cannot be downloaded
                // again until it is released.
                if (balanca.IdUsuarioBloqueador.HasValue)
                    throw new Exception("Balança bloqueada por " + balanca.UsuarioBloqueador?.Nome + "!");

                // consulta as pesagens
                var pesagens = new PesagemReader().ListaPesagens(idBalanca.ToInt(), dataInicial.ToDateTime().Value, dataFinal.ToDateTime().Value);

                var usuario = SessionController.GetSession(sessionId).Usuario;

                // The block is set only after the weighings are read, so a failed read leaves the
                // scale free.
                balanca.IdUsuarioBloqueador = usuario.Id;
                balanca.DataEHoraDoBloqueio = DateTime.Now;

                repo.Balancas.SalvaBalanca(balanca);

                repo.SubmitChanges();

                // registra a transação
                var transacao = new TransacaoRealizadaService();
                transacao.Salva(sessionId, "BALANÇAS", "BLOQUEIO", balanca.Id);

                WorkingUnit.CommitTransaction();

                // retona as pesagens no formato json
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(pesagens) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }
        #endregion

        #region Lote de Item de Estoque

        /// <summary>
        /// idItemDeEstoque comes from the URL as text and is converted with ToInt.
        /// </summary>
        public ApiResponseDTO ListaLotesDoItem(string sessionId, string idItemDeEstoque)
        {
            try
            {
                // valida a sessão
                SessionController.ValidateSession(sessionId);

                // inicializa o banco deg dados
                WorkingUnit.Init(sessionId);

                // consulta os itens de lotes do item filtrado
                var lotes = new LoteDeEstoqueReader().ListaLotesDoItem(idItemDeEstoque.ToInt());

                // retona os itens no formato json
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(lotes) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public ApiResponseDTO ConsultaLote(string sessionId, string idLote)
        {
            try
            {
                // valida a sessão
                SessionController.ValidateSession(sessionId);

                // inicializa o banco deg dados
                WorkingUnit.Init(sessionId);

                // consulta o lote
                var lote = new LoteDeEstoqueReader().ConsultaLote((idLote.ToInt()));

                // retona os itens no formato json
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(lote) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// A lot is looked up by item plus lot number, since the number alone is used here only
        /// together with the item.
        /// </summary>
        public ApiResponseDTO ConsultaLotePorNumero(string sessionId, Stream inputStream)
        {
            try
            {
                // valida a sessão
                SessionController.ValidateSession(sessionId);

                // inicializa o banco deg dados
                WorkingUnit.Init(sessionId);

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o DTO da requisição
                var filtro = JsonConvert.DeserializeObject<FiltroDeConsultaDeLoteDeEstoqueDTO>(json);

                // consulta o lote pelo número
                var lote = new LoteDeEstoqueReader().ConsultaLote(filtro.IdItemDeEstoque, filtro.NumeroDoLote);

                // retona os itens no formato json
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(lote) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Saves a stock lot. The log also records its description.
        /// </summary>
        public ApiResponseDTO SalvaLote(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o DTO da requisição
                var dto = JsonConvert.DeserializeObject<LoteDeEstoqueDTO>(json);

                // consulta o lote a ser alterado ou cria um novo
                var lote = (dto.Id == 0 ? new LoteDeEstoqueBO() : repo.LotesDeEstoque.ConsultaLote(dto.Id)) ?? throw new Exception("Lote não encontrado!");

                lote.Repositorio = repo;

                // atualiza o lote
                lote.Atualiza(dto);

                repo.LotesDeEstoque.SalvaLote(lote);
                // The submit assigns the Id used in the log and in the returned Identificador.
                repo.SubmitChanges();

                // registra a transação
                var acao = dto.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO";
                var transacao = new TransacaoRealizadaService();
                transacao.Salva(sessionId, "LOTES DE ESTOQUE", acao, lote.Id, lote.Descricao);

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(lote.Identificador) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                // remove o cache de itens de estoque
                CacheProvider.RecuperaCache(WorkingUnit.DatabaseName).ItensDeEstoque = null;

                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Deletes a lot. The lot is loaded first so its description and Identificador are still
        /// available for the log and the response after deletion.
        /// </summary>
        public ApiResponseDTO ExcluiLote(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // resgata o id do DTO da requisição
                var id = JsonConvert.DeserializeObject<int>(json);

                // A missing lot fails here, before any deletion is attempted.
                var lote = repo.LotesDeEstoque.ConsultaLote(id) ?? throw new Exception("Lote não encontrado!");
                lote.Repositorio = repo;

                repo.LotesDeEstoque.ExcluiLote(id);
                repo.SubmitChanges();

                // registra a transação
                var transacao = new TransacaoRealizadaService();
                transacao.Salva(sessionId, "LOTES DE ESTOQUE", "EXCLUSÃO", id, lote.Descricao);

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(lote.Identificador) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                // remove o cache de itens de estoque
                CacheProvider.RecuperaCache(WorkingUnit.DatabaseName).ItensDeEstoque = null;

                WorkingUnit.FinalizeWork();
            }
        }
        #endregion

        #region Evento de cadastro de item de estoque

        /// <summary>
        /// Lists item registration processes by filter. This one places Dados before IsSucesso, but
        /// the response is the same shape as elsewhere.
        /// </summary>
        public ApiResponseDTO ListaProcessosDeCadastroDeItensDeEstoque(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                var filtro = JsonConvert.DeserializeObject<FiltroDeProcessosDeCadastroDeItensDeEstoqueDTO>(json);

                // consulta os processos de cadastro
                var processos = new ProcessosDeCadastroDeItensDeEstoqueReader().ListaProcessos(filtro);

                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(processos), IsSucesso = true };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public ApiResponseDTO ConsultaProcessoDeCadastroDeItemDeEstoque(string sessionId, string idProcesso)
        {
            try
            {
                // valida a sessão
                SessionController.ValidateSession(sessionId);

                // inicializa o banco deg dados
                WorkingUnit.Init(sessionId);

                // consulta o processo de cadastro
                var processo = new ProcessoDeCadastroDeItemDeEstoqueReader().ConsultaProcesso(idProcesso.ToInt());

                // retona o processo no formato json
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(processo) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Records an event on an item registration process: approval, rejection, cancellation,
        /// change or comment. Only approval writes the stock item.
        /// </summary>
        public ApiResponseDTO SalvaEventoDeCadastroDeItemDeEstoque(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o DTO da requisição
                var dto = JsonConvert.DeserializeObject<EventoDeItemDeEstoqueDTO>(json);

                var processo = repo.Processos.ConsultaProcesso(dto.IdProcesso) ?? throw new Exception("Processo de cadastro do item de estoque não encontrado!");
                processo.Repositorio = repo;

                // When the event carries no item data, the data of the most recent event that has
                // any (the highest Id) is used. If no event has data, the request fails.
                var dadosItem = dto.ItemDeEstoque ?? JsonConvert.DeserializeObject<ItemDeEstoqueDTO>(processo.Eventos.Where(e => e.Dados != null).OrderByDescending(e => e.Id).FirstOrDefault()?.Dados ?? throw new Exception("Falha ao recuperar o último evento com dados!"));
                // An item Id of 0 means the process is for a new item, so an empty business object
                // is created to receive the data.
                var item = (dadosItem.Id == 0 ? new ItemDeEstoqueBO() : repo.ItensDeEstoque.ConsultaSemUsarCache(dadosItem.Id)) ?? throw new Exception("Item de estoque não encontrado!");
                
                item.Repositorio = repo;

                // The event author is always the session user.
                var usuario = repo.Usuarios.ConsultaUsuarioDaSessao();
                usuario.Repositorio = repo;

                // An unknown TipoDeEvento matches no case: no event is added, and the process is
                // saved unchanged.
                switch (dto.TipoDeEvento)
                {
                    case "Aprovação":
                        // Approval is the only case that writes the item, using the data resolved
                        // above, which is either new data from the request or the latest event
                        // data.
                        processo.Situacao = "Aprovado";
                        // The approval event stores data only when the approver sent a new version
                        // of the item.
                        processo.AdicionaEvento(new ProcessoBO.EventoBO { DataEHora = DateTime.Now, Id = repo.Processos.ProximoIdDeEvento(), IdProcesso = processo.Id, IdUsuario = usuario.Id, Comentarios = "APROVADO",
                            Dados = dto.ItemDeEstoque == null ? null : JsonConvert.SerializeObject(dto.ItemDeEstoque)});
                        new ItemDeEstoqueService().SalvaItemDeEstoque(dadosItem, item, sessionId);
                        // An approved inclusion points at the item it created.
                        processo.IdOrigem = item.Id;
                        break;
                    case "Reprovação":
                        // Rejection keeps the reviewer's comments and adds no item data.
                        processo.Situacao = "Reprovado";
                        processo.AdicionaEvento(new ProcessoBO.EventoBO { DataEHora = DateTime.Now, Id = repo.Processos.ProximoIdDeEvento(), IdProcesso = processo.Id, IdUsuario = usuario.Id, Comentarios = dto.Comentarios});
                        break;
                    case "Cancelamento":
                        processo.Situacao = "Cancelado";
                        processo.AdicionaEvento(new ProcessoBO.EventoBO { DataEHora = DateTime.Now, Id = repo.Processos.ProximoIdDeEvento(), IdProcesso = processo.Id, IdUsuario = usuario.Id, Comentarios = "CANCELADO"});
                        break;
                    case "Alteração":
                        // A change replaces the pending data. A later approval without data then
                        // uses this event, because it has the highest Id with data.
                        processo.AdicionaEvento(new ProcessoBO.EventoBO { DataEHora = DateTime.Now, Id = repo.Processos.ProximoIdDeEvento(), IdProcesso = processo.Id, IdUsuario = usuario.Id, Comentarios = "ALTERAÇÃO",
                            Dados = dto.ItemDeEstoque == null ? null : JsonConvert.SerializeObject(dto.ItemDeEstoque)});
                        break;
                    case "Comentário":
                        processo.AdicionaEvento(new ProcessoBO.EventoBO { DataEHora = DateTime.Now, Id = repo.Processos.ProximoIdDeEvento(), IdProcesso = processo.Id, IdUsuario = usuario.Id, Comentarios = dto.Comentarios});
                        break;
                }

                // The process and its new event are saved in the same transaction as any item
                // saved on approval.
                repo.Processos.SalvaProcesso(processo);

                repo.SubmitChanges();

                WorkingUnit.CommitTransaction();

                // Read after the commit. For a new item that was not approved, item.Id is still 0.
                dadosItem = new ItemDeEstoqueReader().ConsultaItem(item.Id);
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(dadosItem) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                // remove o cache de itens de estoque
                CacheProvider.RecuperaCache(WorkingUnit.DatabaseName).ItensDeEstoque = null;

                WorkingUnit.FinalizeWork();
            }
        }

        #endregion

        #region Relatório de movimentacao de estoque

        /// <summary>
        /// Read-only movement report; ValidateSession is inside the try.
        /// </summary>
        public ApiResponseDTO ConsultaRelatorioDeMovimentacaoDeEstoque(string sessionId, Stream inputStream)
        {
            try
            {
                // valida a sessão
                SessionController.ValidateSession(sessionId);

                // inicializa o banco deg dados
                WorkingUnit.Init(sessionId);

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o filtro da requisição
                var filtro = JsonConvert.DeserializeObject<FiltroDoRelatorioDeMovimentacaoDeEstoqueDTO>(json);

                // consulta o relatório
                var relatorio = new RelatorioDeMovimentacaoDeEstoqueReader().Consulta(filtro);

                // retona o relatório no formato json
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(relatorio) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Same shape as the movement report, with its own filter and reader for the PEPS variant.
        /// </summary>
        public ApiResponseDTO ConsultaRelatorioDeMovimentacaoDeEstoquePeps(string sessionId, Stream inputStream)
        {
            try
            {
                // valida a sessão
                SessionController.ValidateSession(sessionId);

                // inicializa o banco deg dados
                WorkingUnit.Init(sessionId);

                // lê o conteúdo da requisição
                var json = new StreamReader(inputStream).ReadToEnd();

                // deserializa o filtro da requisição
                var filtro = JsonConvert.DeserializeObject<FiltroDoRelatorioDeMovimentacaoDeEstoquePepsDTO>(json);

                // consulta o relatório
                var relatorio = new RelatorioDeMovimentacaoDeEstoquePepsReader().Consulta(filtro);

                // retona o relatório no formato json
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(relatorio) };
            }
            catch (Exception e)
            {
                // em caso de falha, retorna a mensagem de erro
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = e.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }
        #endregion
    }
}
