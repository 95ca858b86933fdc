/*
 * Imports fuel-supply records from a remote service for every database in the context parameters,
 * writes them off from stock cards, posts accounting entries and records an integration event.
 * Execute is the timer callback: per database it finds or creates the SISTEMA user and a session,
 * then calls Sincroniza, which opens its own working unit and transaction. The helper methods
 * share that repository and transaction, and the stock cards stay locked between reading and
 * saving. A failure after the import rolls everything back and commits only an error event. Stock
 * events and the status report go out only after the commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BusinessObjects.service;
using LandeVo;
using DataAccess.Context;
using Domain;
using Domain.Administracao;
using Domain.TortaRix;
using Domain.dto;
using Domain.Estoques;
using Domain.Evento;
using Domain.Frota;
using DataTransfer.DTO;
using Infra.TypeExtension;
using Domain.ContabilidadeGerencial;
using RestSharp.Serializers.Xml;

namespace VeldeVik.scheduled
{
    /// <summary>
    /// Holds one static timer for the whole process; the instance methods keep no state between
    /// calls.
    /// </summary>
    public class SincronizacaoTortaRixService
    {
        /// <summary>
        /// Kept in a static property so the timer stays referenced and keeps firing.
        /// </summary>
        public static Timer Timer { get; private set; }

        public static void Schedule(TimeSpan dueTime, TimeSpan period)
        {
            // Only the first call creates the timer; later calls keep the first due time and
            // period.
            if (Timer != null) { return; }
            Timer = new Timer(Execute, null, dueTime, period);
        }
        /// <summary>
        /// stateInfo is not used. Each database is handled on its own, so a failure in one is
        /// logged and the loop moves on to the next.
        /// </summary>
        public static void Execute(object stateInfo)
        {
            Session session = null;
            var parametersService = new ContextParametersService();
            var parameters = parametersService.Read();
            foreach (string dataBase in parameters.DatabaseNames)
            {
                // Reset on every pass so the finally block never releases the previous database's
                // session a second time.
                session = null;
                try
                {
                    // Binds the data context to this database without a session, because the user
                    // that owns the session may not exist yet.
                    WorkingUnit.InitWithoutSession(dataBase);
                    var repositorio = new Repositorio();
                    // On first run the system user is created with the first profile found and
                    // saved at once, so later runs find it.
                    var usuario = repositorio.Usuarios.Consulta("SISTEMA");
                    if (usuario == null)
                    {
                        var perfil = repositorio.Perfis.ListaPerfis().FirstOrDefault();
                        usuario = new UsuarioBO()
                        {
                            Nome = "SISTEMA",
                            Senha = "<SYSTEM_USER_PASSWORD_HASH>",
                            IdPerfil = perfil.Id
                        };
                        repositorio.Usuarios.SalvaUsuario(usuario);
                        repositorio.SubmitChanges();
                    }
                    usuario.Repositorio = repositorio;
                    // An existing session for this user is reused; otherwise one is created with
                    // credentials that carry no client machine details.
                    session = SessionController.GetSession(dataBase, usuario.Id);
                    if (session == null)
                    {
                        var credenciaisDeUsuario = new CredenciaisDeUsuario()
                        {
                            EnderecoIpDoComputadorCliente = null,
                            NomeDoBancoDeDados = dataBase,
                            NomeDoComputadorCliente = null,
                            NomeDoUsuario = usuario.Nome,
                            NomeDoUsuarioNoWindows = null,
                            SenhaDoUsuario = usuario.Senha
                        };
                        session = SessionController.CreateSession(dataBase, usuario, credenciaisDeUsuario);
                    }
                    // Passing true makes Sincroniza skip databases whose integration is switched
                    // off.
                    new SincronizacaoTortaRixService().Sincroniza(session, true);
                }
                catch (Exception ex)
                {
                    // Sincroniza rethrows with the message only, so that message is all that
                    // reaches this log.
                    LoggerWriter.Write("Falha no agendamento de manutenções - " + ex.Message);
                }
                finally
                {
                    // The session's login count is decremented on every pass; at zero or below the
                    // session is removed, so a session created here with one login is dropped
                    // after this run.
                    WorkingUnit.FinalizeWork();
                    if (session != null)
                    {
                        session.NumeroDeLogins--;
                        if (session.NumeroDeLogins <= 0)
                        {
                            SessionController.RemoveSession(session);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Execute passes isScheduled as true; a caller passing false runs the import even when the
        /// integration is inactive. Returns quietly when no integration parameters exist.
        /// </summary>
        public void Sincroniza(Session session, bool isScheduled)
        {
            try
            {
                // The whole import, stock write-off and accounting run in this one transaction so
                // a rollback undoes all of them.
                WorkingUnit.Init(session.SessionId);
                WorkingUnit.StartTransaction();

                var repositorio = new Repositorio();
                var client = new LandeVo.LandeVo();
                // Guards stock cards by storage location and item so two imports cannot
                // recalculate the same card at once.
                var locker = new FichaDeEstoqueLockControl();

                // Stock events gathered during recalculation are held here and published only
                // after the commit.
                var eventosDeEstoque = new List<EventoBO>();
                var chavesDasFichasDeEstoque = new List<FichaDeEstoqueBO.Chave>();

                var parametros = repositorio.ParametrosDeIntegracaoTortaRix.ConsultaParametros();
                // Returning inside the try still runs the finally block, which finalizes the
                // working unit.
                if (parametros == null) { return; }
                parametros.Repositorio = repositorio;

                if (isScheduled && (!parametros.IsIntegracaoAtiva)) { return; }

                var abastecimentosResponse = client.ImportaAbastecimentos(parametros.EnderecoDoServidor, parametros.Token);
                // The payload list is what the envelope carries into Build; the error counts and
                // the status sent back are both read from it.
                var envelope = new AbastecimentosEnvelopeDTO()
                {
                    AbastecimentosResponse = abastecimentosResponse,
                    AbastecimentosPayload = new AbastecimentosPayloadDTO()
                    {
                        Abastecimentos = new List<AbastecimentoStatusDTO>()
                    }
                };
                var abastecimentos = new AbastecimentoDeCombustivelBuilder(repositorio).Build(envelope);
                // Saved before stock and accounting, inside the same transaction, so the record
                // ids exist for the helpers below.
                repositorio.AbastecimentosDeCombustiveis.IncluiAbastecimentos(abastecimentos);
                repositorio.SubmitChanges();

                // With no records there is nothing to write off or post, but an event is still
                // saved and status still sent.
                if (abastecimentos.Any())
                {
                    try
                    {
                        chavesDasFichasDeEstoque = extraiChaves(abastecimentos);
                        // Cards are loaded from the earliest record date so recalculation covers
                        // every record; records dated the 3rd and the 5th load cards from the 3rd.
                        var dataDeReferencia = abastecimentos.Min(a => a.DataReferencia);
                        var fichasDeEstoque = recuperaFichasDeEstoque(repositorio, locker, chavesDasFichasDeEstoque, dataDeReferencia);
                        var baixasDeEstoqueDic = baixaEstoques(repositorio, locker, fichasDeEstoque, abastecimentos, eventosDeEstoque);
                        // Unlocked as soon as the cards are saved; accounting does not touch them.
                        locker.DesbloqueiaFichas(chavesDasFichasDeEstoque);
                        contabiliza(repositorio, parametros, abastecimentos, baixasDeEstoqueDic);
                        new TransacaoRealizadaService().Salva(session.SessionId, "ABASTECIMENTOS", "INCLUSÃO", abastecimentos.Select(a => a.Id));
                    }
                    catch (Exception ex)
                    {
                        // Also unlocks on failure; the key list is empty if the failure came
                        // before the keys were extracted, so nothing is unlocked then.
                        locker.DesbloqueiaFichas(chavesDasFichasDeEstoque);
                        //Deve rodar o rollback e criar a evento
                        WorkingUnit.RollbackTransaction();
                        WorkingUnit.FinalizeWork();
                        WorkingUnit.Init(session.SessionId);
                        WorkingUnit.StartTransaction();
                        // Records one exception for the whole batch, with the raw response
                        // serialized when it has records.
                        var evento = new EventoTortaRixBO()
                        {
                            Dados = (abastecimentosResponse?.Abastecimentos != null && abastecimentosResponse.Abastecimentos.Any())
                                ? new XmlRestSerializer().Serializer.Serialize(abastecimentosResponse) : "Sem dados",
                            DataEHora = DateTime.Now,
                            Origem = "abastecimentosResponse",
                            Excecoes = ex.Message,
                            NumeroDeItens = abastecimentosResponse?.Abastecimentos?.Count ?? 0,
                            NumeroDeSucessos = 0,
                            NumeroDeExcecoes = 1
                        };
                        evento.Repositorio = repositorio;
                        repositorio.EventosTortaRix.SalvaEvento(evento);
                        repositorio.SubmitChanges();
                        WorkingUnit.CommitTransaction();
                        // Returning here sends no status and publishes no stock events.
                        return;
                    }
                }

                // Records the builder marked with an error reason are counted as exceptions and
                // their reasons joined one per line.
                var abastecimentosComErro = envelope.AbastecimentosPayload.Abastecimentos.Where(a => !string.IsNullOrWhiteSpace(a.MotivoErro))
                                                                   .ToList();

                // Item count comes from the response, success and exception counts from the
                // payload; 10 received with 2 reasons gives 8 successes and 2 exceptions.
                var eventoDeIntegracao = new EventoTortaRixBO()
                {
                    Dados = (abastecimentosResponse?.Abastecimentos != null && abastecimentosResponse.Abastecimentos.Any())
                     ? new XmlRestSerializer().Serializer.Serialize(abastecimentosResponse) : "Sem dados",
                    DataEHora = DateTime.Now,
                    Origem = "abastecimentosResponse",
                    Excecoes = abastecimentosComErro.Any() ? abastecimentosComErro.Select(e => e.MotivoErro).ToSeparatedString("\r\n") : null,
                    NumeroDeItens = abastecimentosResponse?.Abastecimentos?.Count ?? 0,
                    NumeroDeSucessos = envelope.AbastecimentosPayload.Abastecimentos?.Count(a => string.IsNullOrWhiteSpace(a.MotivoErro)) ?? 0,
                    NumeroDeExcecoes = envelope.AbastecimentosPayload.Abastecimentos?.Count(a => !string.IsNullOrWhiteSpace(a.MotivoErro)) ?? 0
                };
                eventoDeIntegracao.Repositorio = repositorio;
                repositorio.EventosTortaRix.SalvaEvento(eventoDeIntegracao);
                repositorio.SubmitChanges();

                WorkingUnit.CommitTransaction();

                // Published against the current database name only after the commit, so a
                // rolled-back import sends no stock events.
                EventosService.IncluiEventos(WorkingUnit.GetDb().Connection.Database, eventosDeEstoque);

                // Status is reported to the service only after the local commit, so a failed commit
                // leaves the records to be sent again; a record already imported is reported again
                // as handled without a second import.
                client.EnviaStatus(parametros.EnderecoDoServidor, parametros.Token, envelope.AbastecimentosPayload);
            }
            catch (Exception ex)
            {
                // Only the message is kept in the new exception; Execute logs it.
                WorkingUnit.RollbackTransaction();
                throw new Exception(ex.Message);
            }
            finally
            {
                // Runs on every exit, including the early returns and the error-event path.
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Yields one key per distinct location and item pair; records on (1,5), (1,5) and (2,5)
        /// give two keys.
        /// </summary>
        internal List<FichaDeEstoqueBO.Chave> extraiChaves(List<AbastecimentoDeCombustivelBO> abastecimentos)
        {
            return abastecimentos.GroupBy(a => new { a.IdLocalDeArmazenagem, a.IdItemDeEstoque })
                                              .Select(grupo => new FichaDeEstoqueBO.Chave()
                                              {
                                                  IdLocalDeArmazenagem = grupo.Key.IdLocalDeArmazenagem,
                                                  IdItemDeEstoque = grupo.Key.IdItemDeEstoque
                                              })
                                              .ToList();
        }

        /// <summary>
        /// Either every card is locked or the call throws, so the caller must unlock the same keys
        /// afterwards. The cards are attached to the repository so later saves are tracked.
        /// </summary>
        internal List<FichaDeEstoqueBO> recuperaFichasDeEstoque(Repositorio repositorio, FichaDeEstoqueLockControl locker,
                                                  List<FichaDeEstoqueBO.Chave> chavesDasFichasDeEstoque,
                                                  DateTime dataDeReferencia)
        {
            if (!locker.BloqueiaFichas(chavesDasFichasDeEstoque))
            {
                throw new Exception("Ficha(s) de estoque em uso. Tente novamente mais tarde!");
            }
            var fichasDeEstoque = repositorio.FichasDeEstoque.ListaFichas(chavesDasFichasDeEstoque, dataDeReferencia);
            repositorio.Associa(fichasDeEstoque);
            return fichasDeEstoque;
        }

        /// <summary>
        /// Each record produces one stock-out item, stored by record id for contabiliza; a repeated
        /// id makes Add throw. The item is added to the card with the record's location and item.
        /// </summary>
        internal Dictionary<int, FichaDeEstoqueBO.Item> baixaEstoques(Repositorio repositorio, FichaDeEstoqueLockControl locker, List<FichaDeEstoqueBO> fichasDeEstoque, List<AbastecimentoDeCombustivelBO> abastecimentos, List<EventoBO> eventosDeEstoque)
        {
            var baixasDeEstoqueDic = new Dictionary<int, FichaDeEstoqueBO.Item>();
            foreach (var abastecimento in abastecimentos)
            {
                var itemBaixa = abastecimento.BaixaEstoque();
                baixasDeEstoqueDic.Add(abastecimento.Id, itemBaixa);
                var fichaDeEstoque = fichasDeEstoque.FirstOrDefault(f => f.IdLocalDeArmazenagem == abastecimento.IdLocalDeArmazenagem
                                                                      && f.IdItemDeEstoque == abastecimento.IdItemDeEstoque);
                fichaDeEstoque.Itens.Add(itemBaixa);
            }

            // Each card is recalculated once after all its items are added, rather than once per
            // record.
            foreach (var fichaDeEstoque in fichasDeEstoque)
            {
                var eventos = fichaDeEstoque.Recalcula();
                eventosDeEstoque.AddRange(eventos);
                repositorio.FichasDeEstoque.SalvaFicha(fichaDeEstoque);
            }

            repositorio.SubmitChanges();

            return baixasDeEstoqueDic;
        }

        /// <summary>
        /// Posts one entry per record, valued from the stock-out item baixaEstoques stored under
        /// that record's id. A missing consumption account is passed as 0; the cost center is
        /// passed as stored.
        /// </summary>
        internal void contabiliza(Repositorio repositorio, ParametrosDeIntegracaoBO parametros, List<AbastecimentoDeCombustivelBO> abastecimentos, Dictionary<int, FichaDeEstoqueBO.Item> baixasDeEstoqueDic)
        {
            var lancamentos = new List<LancamentoContabilBO>();
            foreach (var abastecimento in abastecimentos)
            {
                var baixaDeEstoque = baixasDeEstoqueDic[abastecimento.Id];
                var lancamento = abastecimento.Contabiliza(baixaDeEstoque,
                                                           parametros.IdContaContabilConsumo ?? 0,
                                                           parametros.IdCentroDeCustosConsumo);
                lancamentos.Add(lancamento);
            }

            // Saved in one batch after every entry is built, so one failing record leaves none
            // saved.
            repositorio.LancamentosContabeis.Salva(lancamentos);
            repositorio.SubmitChanges();
        }
    }
}
