/*
 * Serves the fleet module's API calls: fuel-system event trees and lists for the Nuntec and
 * TortaRix integrations, those integrations' parameters and sync runs, and fuel refuellings. Each
 * method validates the session, opens a WorkingUnit for it, calls a reader, repository or service,
 * and wraps the outcome in an ApiResponseDTO carrying either JSON in Dados or the exception text
 * in Mensagem. Every try ends in a finally that calls FinalizeWork. Parameter saves and refuelling
 * saves and deletes start a transaction, commit after their last write and roll back in the catch.
 * Saving a refuelling ties it to a locked stock card, accounting entries and, for one parametrized
 * account, a supplier advance.
 */
namespace VeldeVik.services
{
    using BusinessObjects.service;
    using DataAccess.Cache;
    using DataAccess.Context;
    using DataAccess.DAO;
    using DataAccess.Reader;
    using DataTransfer.DTO;
    using Domain.ContabilidadeGerencial;
    using Domain.TortaRix;
    using Domain.Estoques;
    using Domain.Evento;
    using Domain.Financeiro;
    using Domain.Frota;
    using Domain.Nuntec;
    using VeldeVik.scheduled;
    using Infra.TypeExtension;
    using Newtonsoft.Json;
    using System;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Service API relativo ao módulo Frota
    /// </summary>
    public class FrotaAPIService : IFrotaAPIService
    {
        /// <summary>
        /// Returns the Nuntec event tree as JSON built by EventoNuntecReader; the read runs inside
        /// the working unit opened for this session and writes nothing.
        /// </summary>
        public ApiResponseDTO ListaArvoreDeEventosNuntec(string sessionId)
        {
            // Called before the try, so an exception from session validation reaches the caller
            // directly rather than becoming a failure response, and FinalizeWork is not run
            // because Init has not run yet.
            SessionController.ValidateSession(sessionId);
            try
            {
                // Init must come before any reader or repository is created, because they work
                // against the working unit opened here for this session.
                WorkingUnit.Init(sessionId);

                var dto = new EventoNuntecReader().ListaArvore();

                return new ApiResponseDTO
                {
                    Dados = JsonConvert.SerializeObject(dto),
                    IsSucesso = true
                };
            }
            catch (Exception ex)
            {
                // Any exception, from the reader or from serialization, is reported as IsSucesso
                // false with only its message; no transaction was started, so nothing is rolled
                // back.
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = ex.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Lists the Nuntec events for one calendar day given as a string.
        /// </summary>
        public ApiResponseDTO ListaEventosNuntec(string sessionId, string dataDoEvento)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);

                // ToDateTime yields a nullable value; if it has none, .Value throws
                // InvalidOperationException, which the catch returns as a failure. .Date drops the
                // time, so "2020-03-05 14:30" is queried as midnight of that day.
                var dto = new EventoNuntecReader().ListaEventos(dataDoEvento.ToDateTime().Value.Date);

                return new ApiResponseDTO
                {
                    IsSucesso = true,
                    Dados = JsonConvert.SerializeObject(dto)
                };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = ex.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Returns one Nuntec event looked up by the numeric id passed as a string.
        /// </summary>
        public ApiResponseDTO ConsultaEventoNuntec(string sessionId, string idEvento)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);

                // The id arrives as text and is converted with ToInt before the reader looks it
                // up; an exception from the conversion or the lookup becomes a failure response.
                var dto = new EventoNuntecReader().ConsultaEvento(idEvento.ToInt());

                return new ApiResponseDTO
                {
                    IsSucesso = true,
                    Dados = JsonConvert.SerializeObject(dto)
                };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = ex.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Runs a Nuntec synchronization for the caller's session on demand; the request body
        /// stream is not read.
        /// </summary>
        public ApiResponseDTO SincronizaNuntec(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);

                // The session object, not just its id, is what the sync service receives, together
                // with false as its second argument.
                var session = SessionController.GetSession(sessionId);
                var sincronizacaoNuntecService = new SincronizacaoNuntecService();
                sincronizacaoNuntecService.Execute(session, false);

                return new ApiResponseDTO
                {
                    IsSucesso = true
                };
            }
            catch (Exception ex)
            {
                // A failing sync rolls back the working unit's transaction before the failure
                // response is built; this method itself never calls StartTransaction.
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = ex.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Returns the stored Nuntec integration parameters, or an empty DTO when none are stored
        /// yet, so callers always get a DTO rather than a failure for the missing case.
        /// </summary>
        public ApiResponseDTO ConsultaParametrosDeIntegracaoNuntec(string sessionId)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);

                ParametrosDeIntegracaoNuntecDTO dto;
                var repositorio = new Repositorio();
                // ConsultaParametros returns null when no parameter record exists; the branch
                // below handles that case.
                var bo = repositorio.ParametrosDeIntegracaoNuntec.ConsultaParametros();

                if (bo == null)
                {
                    dto = new ParametrosDeIntegracaoNuntecDTO();
                }
                else
                {
                    // The repository is attached to the BO before GeraDTO; the same
                    // attach-then-call pattern precedes Atualiza, Valida and the other BO calls in
                    // this file.
                    bo.Repositorio = repositorio;
                    dto = bo.GeraDTO();
                }

                return new ApiResponseDTO
                {
                    Dados = JsonConvert.SerializeObject(dto),
                    IsSucesso = true
                };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = ex.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Creates or updates the single Nuntec parameter record from the JSON body, audits the
        /// change and clears the cached system parameters, all in one transaction.
        /// </summary>
        public ApiResponseDTO SalvaParametrosDeIntegracaoNuntec(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);
                // The transaction opens before the body is read, so a malformed JSON body also
                // goes through the catch's rollback.
                WorkingUnit.StartTransaction();

                var repositorio = new Repositorio();
                // The whole request body is read as text and deserialized into the parameters DTO;
                // an empty or invalid body throws and is returned as a failure.
                var jsonTexto = new StreamReader(inputStream).ReadToEnd();
                var dto = JsonConvert.DeserializeObject<ParametrosDeIntegracaoNuntecDTO>(jsonTexto);
                var bo = repositorio.ParametrosDeIntegracaoNuntec.ConsultaParametros();

                // With no stored record a new BO is created, so the first save inserts and later
                // ones update the same record that ConsultaParametros finds.
                if (bo == null)
                {
                    bo = new ParametrosDeIntegracaoNuntecBO();
                }

                bo.Repositorio = repositorio;
                bo.Atualiza(dto);

                repositorio.ParametrosDeIntegracaoNuntec.SalvaParametros(bo);
                // SubmitChanges sends the pending parameter changes inside the transaction; they
                // only become permanent at CommitTransaction below.
                repositorio.SubmitChanges();

                // Audit entry for the change, written in the same transaction so a rollback
                // removes it too; 0 is passed as the record id.
                new TransacaoRealizadaService().Salva(sessionId, "INTEGRAÇÃO NUNTEC", "ALTERAÇÃO", 0);

                WorkingUnit.CommitTransaction();

                // Done only after the commit: a failure earlier goes to the catch and leaves the
                // cached ParametrosDeSistema for this database untouched.
                var cache = CacheProvider.RecuperaCache(WorkingUnit.DatabaseName);
                cache.ParametrosDeSistema = null;

                return new ApiResponseDTO
                {
                    IsSucesso = true
                };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = ex.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Returns the TortaRix event tree as JSON, mirroring the Nuntec version with
        /// EventoTortaRixReader.
        /// </summary>
        public ApiResponseDTO ListaArvoreDeEventosTortaRix(string sessionId)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);

                var dto = new EventoTortaRixReader().ListaArvore();

                return new ApiResponseDTO
                {
                    Dados = JsonConvert.SerializeObject(dto),
                    IsSucesso = true
                };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = ex.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Lists the TortaRix events for one calendar day given as a string.
        /// </summary>
        public ApiResponseDTO ListaEventosTortaRix(string sessionId, string dataDoEvento)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);

                // Same date handling as the Nuntec list: a missing parsed value throws on .Value,
                // and the time part is dropped by .Date.
                var dto = new EventoTortaRixReader().ListaEventos(dataDoEvento.ToDateTime().Value.Date);

                return new ApiResponseDTO
                {
                    IsSucesso = true,
                    Dados = JsonConvert.SerializeObject(dto)
                };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = ex.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Returns one TortaRix event looked up by the numeric id passed as a string.
        /// </summary>
        public ApiResponseDTO ConsultaEventoTortaRix(string sessionId, string idEvento)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);

                var dto = new EventoTortaRixReader().ConsultaEvento(idEvento.ToInt());

                return new ApiResponseDTO
                {
                    IsSucesso = true,
                    Dados = JsonConvert.SerializeObject(dto)
                };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = ex.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Runs a TortaRix synchronization for the caller's session; the request body stream is not
        /// read.
        /// </summary>
        public ApiResponseDTO SincronizaTortaRix(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);

                var session = SessionController.GetSession(sessionId);
                var sincronizacaoService = new SincronizacaoTortaRixService();
                // Unlike the Nuntec sync, this service is driven through Sincroniza, again with
                // the session and false.
                sincronizacaoService.Sincroniza(session, false);

                return new ApiResponseDTO
                {
                    IsSucesso = true
                };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = ex.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Returns the stored TortaRix integration parameters, or an empty DTO when none exist.
        /// </summary>
        public ApiResponseDTO ConsultaParametrosDeIntegracaoTortaRix(string sessionId)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);

                ParametrosDeIntegracaoTortaRixDTO dto;
                var repositorio = new Repositorio();
                var bo = repositorio.ParametrosDeIntegracaoTortaRix.ConsultaParametros();

                if (bo == null)
                {
                    dto = new ParametrosDeIntegracaoTortaRixDTO();
                }
                else
                {
                    bo.Repositorio = repositorio;
                    dto = bo.GeraDTO();
                }

                return new ApiResponseDTO
                {
                    Dados = JsonConvert.SerializeObject(dto),
                    IsSucesso = true
                };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = ex.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Creates or updates the single TortaRix parameter record, with the same transaction,
        /// audit and cache steps as the Nuntec save.
        /// </summary>
        public ApiResponseDTO SalvaParametrosDeIntegracaoTortaRix(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repositorio = new Repositorio();
                var jsonTexto = new StreamReader(inputStream).ReadToEnd();
                // The body is deserialized into the TortaRix parameters DTO; invalid JSON throws
                // inside the transaction and is rolled back.
                var dto = JsonConvert.DeserializeObject<ParametrosDeIntegracaoTortaRixDTO>(jsonTexto);
                var bo = repositorio.ParametrosDeIntegracaoTortaRix.ConsultaParametros();

                if (bo == null)
                {
                    bo = new ParametrosDeIntegracaoTortaRixBO();
                }

                bo.Repositorio = repositorio;
                bo.Atualiza(dto);

                repositorio.ParametrosDeIntegracaoTortaRix.SalvaParametros(bo);
                repositorio.SubmitChanges();

                // The audit entry uses its own integration label, distinct from the Nuntec save's,
                // with 0 as the record id.
                new TransacaoRealizadaService().Salva(sessionId, "INTEGRAÇÃO BRANELOR SMART", "ALTERAÇÃO", 0);

                WorkingUnit.CommitTransaction();

                // Cached system parameters are cleared only after a successful commit, as in the
                // Nuntec save.
                var cache = CacheProvider.RecuperaCache(WorkingUnit.DatabaseName);
                cache.ParametrosDeSistema = null;

                return new ApiResponseDTO
                {
                    IsSucesso = true
                };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = ex.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Lists refuellings between two dates passed as strings, returned as JSON.
        /// </summary>
        public ApiResponseDTO ListaAbastecimentosDeCombustiveis(string sessionId, string dataInicial, string dataFinal)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);

                // Unlike the event lists, the full parsed values are passed with their time parts;
                // either string without a parsed value makes .Value throw, returned as a failure.
                var dto = new AbastecimentoDeCombustivelReader().ListaAbastecimentos(dataInicial.ToDateTime().Value, dataFinal.ToDateTime().Value);

                return new ApiResponseDTO
                {
                    IsSucesso = true,
                    Dados = JsonConvert.SerializeObject(dto)
                };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = ex.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Returns one refuelling looked up by the numeric id passed as a string.
        /// </summary>
        public ApiResponseDTO ConsultaAbastecimentoDeCombustivel(string sessionId, string idAbastecimento)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);

                var dto = new AbastecimentoDeCombustivelReader().ConsultaAbastecimento(idAbastecimento.ToInt());

                return new ApiResponseDTO
                {
                    IsSucesso = true,
                    Dados = JsonConvert.SerializeObject(dto)
                };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = ex.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Saves a new or edited refuelling: it replaces any earlier stock movement and supplier
        /// advance, posts a new stock issue on the locked stock card, then books either a direct
        /// accounting entry or a supplier advance, and returns the updated DTO.
        /// </summary>
        public ApiResponseDTO SalvaAbastecimentoDeCombustivel(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            // One lock-control instance serves both the lock below and the releases on the success
            // path and in finally.
            var fichaDeEstoqueLockControl = new FichaDeEstoqueLockControl();
            // Stays null until the card is locked, and is set back to null once it is released, so
            // finally knows whether this request still holds a lock.
            Tuple<int, int> fichaBloqueada = null;
            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repositorio = new Repositorio();
                var jsonTexto = new StreamReader(inputStream).ReadToEnd();
                var dto = JsonConvert.DeserializeObject<AbastecimentoDeCombustivelDTO>(jsonTexto);
                // Id 0 means a new refuelling; any other id loads the stored one, which may come
                // back null.
                var abastecimentoDeCombustivelBO = dto.Id == 0 ? new AbastecimentoDeCombustivelBO() : repositorio.AbastecimentosDeCombustiveis.ConsultaAbastecimento(dto.Id);

                // Only an existing id can reach this null, when no refuelling with that id is
                // stored.
                if (abastecimentoDeCombustivelBO == null)
                {
                    throw new Exception("Abastecimento não encontrado!");
                }

                abastecimentoDeCombustivelBO.Repositorio = repositorio;
                // The DTO's values are applied and validated before anything is saved, so a
                // validation exception leaves no write to roll back from this method.
                abastecimentoDeCombustivelBO.Atualiza(dto);
                abastecimentoDeCombustivelBO.Valida();

                repositorio.AbastecimentosDeCombustiveis.SalvaAbastecimento(abastecimentoDeCombustivelBO);
                repositorio.SubmitChanges();

                // Looks up the stock movement linked to this refuelling's dto.Id; when one exists,
                // it and its accounting entry are deleted so the recalculation below posts only
                // the new issue.
                var movimentoBO = abastecimentoDeCombustivelBO.Id == 0 ? null : repositorio.MovimentosDeEstoque.Consulta("AbastecimentoDeCombustivel", dto.Id);

                if (movimentoBO != null)
                {
                    repositorio.MovimentosDeEstoque.ExcluiMovimento(movimentoBO.Id);
                    repositorio.LancamentosContabeis.Exclui("MovimentoDeEstoque", movimentoBO.Id);
                    repositorio.SubmitChanges();
                }

                // Only an edit can have an older supplier advance; it is removed with its
                // accounting entry because one of the two branches below books the advance again
                // when it applies.
                if (dto.Id > 0)
                {
                    var adiantamentoAFornecedorBO = repositorio.AdiantamentosAFornecedores.ConsultaAdiantamentoVinculadoAAbastecimentoDeCombustivel(dto.Id);

                    if (adiantamentoAFornecedorBO != null)
                    {
                        repositorio.AdiantamentosAFornecedores.Exclui(adiantamentoAFornecedorBO.Id);
                        repositorio.LancamentosContabeis.Exclui("Adiantamento", adiantamentoAFornecedorBO.Id);
                        repositorio.SubmitChanges();
                    }
                }

                // The stock card is locked only after the old movement and advance are removed,
                // and it is released on the success path below; if anything between here and
                // the release throws, the finally block releases it.
                if (!fichaDeEstoqueLockControl.BloqueiaFicha(abastecimentoDeCombustivelBO.IdLocalDeArmazenagem, abastecimentoDeCombustivelBO.IdItemDeEstoque))
                {
                    throw new Exception("Ficha de estoque em uso. Aguarde alguns segundos e tente novamente!");
                }
                // Records exactly which storage place and stock item were locked, so the release
                // in finally uses the same pair even if the BO changes.
                fichaBloqueada = Tuple.Create(abastecimentoDeCombustivelBO.IdLocalDeArmazenagem, abastecimentoDeCombustivelBO.IdItemDeEstoque);

                // The card is fetched for the refuelling's storage place, item and reference date;
                // the third argument is passed as null.
                var fichaDeEstoqueBO = repositorio.FichasDeEstoque.ConsultaFicha(abastecimentoDeCombustivelBO.IdLocalDeArmazenagem, abastecimentoDeCombustivelBO.IdItemDeEstoque,
                    null, abastecimentoDeCombustivelBO.DataReferencia);
                fichaDeEstoqueBO.Repositorio = repositorio;

                // BaixaEstoque builds the stock issue item; the same item is later used for
                // accounting and for the cost values returned to the caller.
                var itemMovimentoEstoque = abastecimentoDeCombustivelBO.BaixaEstoque();

                fichaDeEstoqueBO.Itens.Add(itemMovimentoEstoque);

                // Recalcula runs over the card with the new item added and returns events that are
                // saved here and handed to EventosService only after the commit.
                var eventos = fichaDeEstoqueBO.Recalcula();

                repositorio.FichasDeEstoque.SalvaFicha(fichaDeEstoqueBO);
                repositorio.SubmitChanges();

                // The card is released as soon as it is saved, before accounting work, and
                // fichaBloqueada is cleared so finally does not release it a second time.
                fichaDeEstoqueLockControl.DesbloqueiaFicha(abastecimentoDeCombustivelBO.IdLocalDeArmazenagem, abastecimentoDeCombustivelBO.IdItemDeEstoque);
                fichaBloqueada = null;

                if (eventos.Any())
                {
                    repositorio.Eventos.SalvaEventos(eventos);
                    repositorio.SubmitChanges();
                }

                // The account parametrized for supplier advances decides which of the two bookings
                // below applies.
                var contaDeAdiantamentoParametrizada = repositorio.ContasContabeis
                    .ConsultaContaParametrizada("CONTA_CONTABIL_ADIANTAMENTOS_A_FORNECEDORES");

                // Example: if the parametrized account has id 57 and the debit account sent is 57,
                // the advance branch runs; any other debit account, or no parametrized account at
                // all, books a direct accounting entry.
                if (contaDeAdiantamentoParametrizada == null || dto.IdContaDebito != contaDeAdiantamentoParametrizada.Id)
                {
                    var lancamentoContabil = abastecimentoDeCombustivelBO.Contabiliza(itemMovimentoEstoque, dto.IdContaDebito, dto.IdCentroDeCusto);

                    repositorio.LancamentosContabeis.Salva(lancamentoContabil);
                    repositorio.SubmitChanges();

                    new TransacaoRealizadaService().Salva(sessionId, "ABASTECIMENTOS", dto.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO", abastecimentoDeCombustivelBO.Id);
                }
                else
                {
                    // Finds the advance account for the storage place's company and the asset
                    // owner; with no owner the titular id is 0.
                    var contaDeAdiantamento = repositorio.ContasDeAdiantamento
                        .Consulta(abastecimentoDeCombustivelBO.LocalDeArmazenagem.IdEmpresa,
                            abastecimentoDeCombustivelBO.ItemDeImobilizado.Proprietario?.Id ?? 0);

                    if (contaDeAdiantamento == null)
                    {
                        // When no advance account exists yet, one is created as active, tied to
                        // the parametrized ledger account and named after the asset owner, then
                        // saved so the advance below can refer to it.
                        contaDeAdiantamento = new ContaDeAdiantamentoBO
                        {
                            Ativa = true,
                            IdContaContabil = contaDeAdiantamentoParametrizada.Id,
                            IdEmpresa = abastecimentoDeCombustivelBO.LocalDeArmazenagem.IdEmpresa,
                            IdTitular = abastecimentoDeCombustivelBO.ItemDeImobilizado.IdProprietario,
                            Nome = abastecimentoDeCombustivelBO.ItemDeImobilizado.Proprietario.Nome
                        };

                        contaDeAdiantamento.Repositorio = repositorio;

                        repositorio.ContasDeAdiantamento.Salva(contaDeAdiantamento);
                        repositorio.SubmitChanges();
                    }

                    // The advance is built from the same stock issue item, then saved before its
                    // accounting entry is generated from it.
                    var adiantamentoAFornecedorBO = abastecimentoDeCombustivelBO.GeraAdiantamentoAFornecedor(itemMovimentoEstoque, contaDeAdiantamento);

                    repositorio.AdiantamentosAFornecedores.Salva(adiantamentoAFornecedorBO);
                    repositorio.SubmitChanges();

                    var lancamentoContabil = adiantamentoAFornecedorBO.ContabilizaAdiantamentoEmCombustivel();

                    repositorio.LancamentosContabeis.Salva(lancamentoContabil);
                    repositorio.SubmitChanges();

                    // Both the refuelling and the advance are audited, each as inclusion or change
                    // depending on whether the request arrived with id 0.
                    new TransacaoRealizadaService().Salva(sessionId, "ABASTECIMENTOS", dto.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO", abastecimentoDeCombustivelBO.Id);
                    new TransacaoRealizadaService().Salva(sessionId, "ADIANTAMENTOS", dto.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO", adiantamentoAFornecedorBO.Id);
                }

                // The DTO is sent back with the stored id and timestamp and with the cost values
                // read from the issue item after Recalcula.
                dto.Id = abastecimentoDeCombustivelBO.Id;
                dto.TimeStamp = abastecimentoDeCombustivelBO.TimeStamp;
                dto.CustoMedio = itemMovimentoEstoque.CustoMedio;
                dto.ValorTotal = itemMovimentoEstoque.ValorMovimento;

                // Committed only after every write above; any exception before this point goes to
                // the catch and is rolled back.
                WorkingUnit.CommitTransaction();

                // Events are passed on only after the commit, using the database name of the
                // current connection.
                EventosService.IncluiEventos(WorkingUnit.GetDb().Connection.Database, eventos);

                return new ApiResponseDTO
                {
                    IsSucesso = true,
                    Dados = JsonConvert.SerializeObject(dto)
                };
            }
            catch (Exception ex)
            {
                // Rolls back everything written since StartTransaction; a held card lock is
                // released afterwards in finally.
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = ex.Message
                };
            }
            finally
            {
                // Only a card this request locked is released, before the working unit whose
                // database names the lock is finalized.
                if (fichaBloqueada != null)
                {
                    fichaDeEstoqueLockControl.DesbloqueiaFicha(fichaBloqueada.Item1, fichaBloqueada.Item2);
                }
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Deletes a refuelling given its id as the JSON body: the stock movement and its
        /// accounting entry go first, then any supplier advance with its entry, and the refuelling
        /// last.
        /// </summary>
        public ApiResponseDTO ExcluiAbastecimentoDeCombustivel(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repositorio = new Repositorio();
                var jsonTexto = new StreamReader(inputStream).ReadToEnd();
                // The body must be a bare JSON integer, such as 42; anything else throws and the
                // transaction is rolled back.
                var id = JsonConvert.DeserializeObject<int>(jsonTexto);
                // A refuelling without a stock movement cannot be deleted here: the null check
                // below throws before anything else is removed.
                var movimentoBO = new MovimentoDeEstoqueDAO().Consulta("AbastecimentoDeCombustivel", id);

                if (movimentoBO == null)
                {
                    throw new Exception("Movimento de estoque não encontrado!");
                }

                // The movement is deleted through MovimentoDeEstoqueDAO rather than through the
                // repository used for the other deletes.
                new MovimentoDeEstoqueDAO().Exclui(movimentoBO);

                var lancamentoDoMovimentoDeEstoque = repositorio.LancamentosContabeis.Consulta("MovimentoDeEstoque", movimentoBO.Id);

                if (lancamentoDoMovimentoDeEstoque != null)
                {
                    lancamentoDoMovimentoDeEstoque.Repositorio = repositorio;
                    // ValidaAnoAgricola runs before the entry is deleted, so if it throws, the
                    // catch rolls back the transaction instead of removing the entry.
                    lancamentoDoMovimentoDeEstoque.ValidaAnoAgricola();

                    repositorio.LancamentosContabeis.Exclui("MovimentoDeEstoque", movimentoBO.Id);
                    repositorio.SubmitChanges();
                }

                // A refuelling saved against the supplier-advance account has an advance instead;
                // it goes with its accounting entry, checked the same way.
                var adiantamentoAFornecedorBO = repositorio.AdiantamentosAFornecedores.ConsultaAdiantamentoVinculadoAAbastecimentoDeCombustivel(id);

                // When the advance has no accounting entry, no validation runs, but the advance is
                // still deleted and Exclui is still called for its entry.
                if (adiantamentoAFornecedorBO != null)
                {
                    var lancamentoDoAdiantamento = repositorio.LancamentosContabeis.Consulta("Adiantamento", adiantamentoAFornecedorBO.Id);

                    if (lancamentoDoAdiantamento != null)
                    {
                        lancamentoDoAdiantamento.Repositorio = repositorio;
                        lancamentoDoAdiantamento.ValidaAnoAgricola();
                    }

                    repositorio.AdiantamentosAFornecedores.Exclui(adiantamentoAFornecedorBO.Id);
                    repositorio.LancamentosContabeis.Exclui("Adiantamento", adiantamentoAFornecedorBO.Id);
                    repositorio.SubmitChanges();
                }

                // The refuelling itself is removed only after its movement, advance and their
                // entries, once their deletions have been submitted.
                repositorio.AbastecimentosDeCombustiveis.ExcluiAbastecimento(id);
                repositorio.SubmitChanges();

                // The audit entry uses the deleted refuelling's id and is part of the same
                // transaction.
                new TransacaoRealizadaService().Salva(sessionId, "ABASTECIMENTOS", "EXCLUSÃO", id);

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO
                {
                    IsSucesso = true
                };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO
                {
                    IsSucesso = false,
                    Mensagem = ex.Message
                };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }
    }
}
