/*
 * Serves a mobile client's requests: login, listings of input applications and service orders, and
 * changes to application sheets, stock withdrawals and returns, service-order time entries, and
 * order closing and approval. Each write operation follows the same path: validate the session,
 * bind WorkingUnit to it, open a transaction, read a JSON body from the stream, apply domain
 * changes through one Repositorio, record an audit entry through TransacaoRealizadaService, then
 * commit. On failure the transaction is rolled back and the exception message is returned in an
 * ApiResponseMDTO with IsSucesso false, and WorkingUnit.FinalizeWork always runs last. Operations
 * that touch stock sheets hold a lock per storage location and stock item through
 * FichaDeEstoqueLockControl, and they publish the produced events only after commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Net;
using System.ServiceProcess;
using System.Web;
using System.ServiceModel.Web;
using RemoteMobileDataTransfer.DTO;
using RemoteMobileDataTransfer.Events;
using Newtonsoft.Json;
using Domain.Administracao;
using DataTransfer.DTO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using DataAccess.Context;
using DataAccess.Reader;
using Domain.ControleAgricola;
using Domain.Estoques;

using BusinessObjects.service;
using Domain.dto;
using System.Data.Linq;

namespace VeldeVik.services {

     
    /// <summary>
    /// Every method creates its own Repositorio and lock control and keeps no state between calls,
    /// so all shared context is the session-bound WorkingUnit.
    /// </summary>
    public class MobileAPIService :  IMobileAPIService {
       
        public string ConsultaVersaoDoServico() {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString().Trim();
        }

        /// <summary>
        /// Authenticates without an existing session, opens a mobile session, and returns the
        /// session id, the permitted feature ids and the required approval count as a JSON string
        /// inside Dados.
        /// </summary>
        public ApiResponseMDTO Login(Stream inputStream) {
            try {
                string data = new StreamReader(inputStream).ReadToEnd();
                var request = JsonConvert.DeserializeObject<LoginRequestMDTO>(data);
                // The database name is trimmed and upper-cased here and in the credentials, so "
                // fazenda " and "FAZENDA" select the same database and the same session key.
                WorkingUnit.InitWithoutSession(request.DatabaseName.Trim().ToUpper());
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                // The client IP comes from the WCF remote endpoint message property, so this only
                // works inside an incoming operation context.
                string ipComputadorCliente = (OperationContext.Current.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty).Address;
                // The user name is upper-cased and the password is trimmed, lower-cased and then
                // hashed, so "Abc " and "abc" produce the same hash; ConsultaUsuario is given
                // these normalized forms.
                CredenciaisDeUsuario credenciais = new CredenciaisDeUsuario {
                    EnderecoIpDoComputadorCliente = ipComputadorCliente,
                    NomeDoBancoDeDados = request.DatabaseName.Trim().ToUpper(),
                    NomeDoComputadorCliente = request.DeviceName,
                    NomeDoUsuario = request.UserName.Trim().ToUpper(),
                    SenhaDoUsuario = CryptografyProvider.asMD5(request.Password.Trim().ToLower())
                };
                // License validation runs before any user lookup; if it throws, the catch below
                // turns its message into a failed response.
                new LicencaController().Valida();
                UsuarioBO usr = repositorio.Usuarios.ConsultaUsuario(credenciais.NomeDoUsuario, credenciais.SenhaDoUsuario);
                // An Id of 0 is treated the same as no user. The wrong-credentials case and the
                // inactive-user case both write an audit entry keyed by the credentials, since no
                // session exists yet, and then throw the same generic message.
                if (usr == null || usr.Id == 0) {
                    new TransacaoRealizadaService().Salva(credenciais, "LOGIN", "LOGIN", "Acesso negado. Nome e/ou senha incorretos!");
                    throw new Exception("Acesso negado!");
                }
                if (!usr.Ativo) {
                    new TransacaoRealizadaService().Salva(credenciais, "LOGIN", "LOGIN", "Acesso negado. Usuário inativo!");
                    throw new Exception("Acesso negado!");
                }                
                usr.Repositorio = repositorio;
                // Only one device per user and database may hold a mobile session: any existing
                // session from a different DeviceName blocks login, while sessions from the same
                // device name do not block it.
                if (SessionController.GetMobileSessions(credenciais.NomeDoBancoDeDados, usr.Id).Any(s => s.NomeDoComputadorCliente != request.DeviceName)) {
                    throw new Exception(string.Format("Há uma sessão ativa de {0} em outro dispositivo!", request.UserName));
                }
                // The session id created here is returned to the client and is the sessionId every
                // other method validates.
                Session session = SessionController.CreateSession(credenciais.NomeDoBancoDeDados, usr, credenciais);
                var permissoes = new PermissaoPorFuncionalidadeReader().ListaPermissoesMobile(usr.IdPerfil);
                // The same system parameter limits approvals in AprovaOrdemDeServico; the client
                // receives it so it can show how many approvals an order needs.
                var numeroDeAprovacoesDaOS = repositorio.ParametrosDeSistema.ValorDeParametroAsInt("QUANTIDADE_DE_APROVACOES_PARA_OS");
                // Once the session exists, the successful login is audited by session id instead
                // of by credentials.
                new TransacaoRealizadaService().Salva(session.SessionId, "LOGIN", "LOGIN");
                WorkingUnit.CommitTransaction();
                var response = new LoginResponseMDTO {
                    SessionId = session.SessionId,
                    IdsFuncionalidadesPermitidas = permissoes,
                    NumeroDeAprovacoesDaOS = numeroDeAprovacoesDaOS,

                };
                // Dados holds the response serialized a second time, so the client deserializes
                // the envelope and then the string inside it.
                return new ApiResponseMDTO {
                    IsSucesso = true,
                    Dados = JsonConvert.SerializeObject(response)
                };   
            }
            catch (Exception ex) {
                // On failure the transaction is committed, not rolled back, so anything written
                // before the exception, such as the denied-access audit entries, is kept; an error
                // from that commit is swallowed so the original message is still returned.
                try {
                    WorkingUnit.CommitTransaction();
                }
                catch { 
                
                }                
                return new ApiResponseMDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally {
                // Runs on success and failure alike, after commit, to release the working unit.
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// A read-only listing with no transaction. Unlike the write methods, a failure sets HTTP
        /// 500 with the exception message as status description and returns null instead of an
        /// ApiResponseMDTO.
        /// </summary>
        public AplicacoesDeInsumosMDTO ListaAplicacoesDeInsumos(string sessionId) {
            try {
                // The session is validated before WorkingUnit is bound to it, so an unknown or
                // expired id fails before any database work.
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                var reader = new AplicacoesDeInsumosMDTOReader();
                return reader.ListaAplicacoes();
            }
            catch (Exception ex) {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = ex.Message;
                return null;
            }
            finally {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Same read-only pattern as the applications listing: no transaction, HTTP 500 and a null
        /// body on any exception.
        /// </summary>
        public OrdensDeServicosMDTO ListaOrdensDeServicos(string sessionId) {
            try {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                var reader = new OrdensDeServicosMDTOReader();
                return reader.ListaOrdens();
            }
            catch (Exception ex) {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = ex.Message;
                return null;
            }
            finally {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Adds one input application to the sheet for the crop's year and farm, the storage
        /// location and the date, creating the sheet when none exists. It then deducts the stock,
        /// regenerates the sheet's accounting entries and stores the resulting events, all in one
        /// transaction.
        /// </summary>
        public ApiResponseMDTO IncluiAplicacaoDeInsumo(string sessionId, Stream inputStream) {
            var lockControl = new FichaDeEstoqueLockControl();
            // Stays null until a lock is actually acquired, so the finally block releases only a
            // lock this call holds.
            var lockedFicha = null as Tuple<int, int>;
            try {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                string data = new StreamReader(inputStream).ReadToEnd();
                var evento = JsonConvert.DeserializeObject<AplicacaoDeInsumoIncluida>(data);
                // The session user is required because the factory records the user's name on a
                // newly created sheet.
                var usuario = repositorio.Usuarios.ConsultaUsuarioDaSessao() ?? throw new Exception("Usuário não encontrado");
                // The repository is assigned only when the loaded object has none, so an existing
                // one is kept.
                usuario.Repositorio = usuario.Repositorio ?? repositorio;
                var lavoura = repositorio.Lavouras.Consulta(evento.IdLavoura) ?? throw new Exception("Lavoura não encontrada");
                lavoura.Repositorio = lavoura.Repositorio ?? repositorio;
                // Lookup key is the crop's IdAnoAgricola and IdFazenda plus the event's location
                // and date; two applications with the same four values end up on the same sheet.
                var ficha = repositorio.FichasDeAplicacaoDeInsumos.ConsultaFicha(lavoura.IdAnoAgricola, lavoura.IdFazenda, 
                    evento.IdLocalDeArmazenagem, evento.Data) 
                    ?? new FichaDeAplicacaoDeInsumosFactory().CriaFicha(usuario.Nome, lavoura, evento);
                ficha.Repositorio = repositorio;
                // Decided before saving: an Id of 0 means the factory just created the sheet, so
                // the audit records INCLUSÃO; an existing sheet records ALTERAÇÃO.
                string operacao = ficha.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO";
                
                // The Uid comes from the client and is the key later used by the alteration and
                // deletion methods to find this application.
                var aplicacao = new FichaDeAplicacaoDeInsumosBO.Aplicacao  {
                    Area = evento.Area,
                    Dose = evento.Dose,
                    IdItemDeEstoque = evento.IdItemDeEstoque,
                    IdLavoura = evento.IdLavoura,
                    QuantidadeTotal = evento.QuantidadeTotal,
                    Uid = evento.UidAplicacao
                };
                
                ficha.AdicionaAplicacao(aplicacao);
                repositorio.FichasDeAplicacaoDeInsumos.SalvaFicha(ficha);
                // The sheet and application are submitted before the stock lock is requested, so
                // they are in the database when the stock sheet is processed; if the lock then
                // fails, the rollback removes them again.
                repositorio.SubmitChanges();

                // The lock key is (storage location, stock item). If another operation holds it,
                // the request fails with a retry message instead of waiting.
                if (!lockControl.BloqueiaFicha(evento.IdLocalDeArmazenagem, evento.IdItemDeEstoque)) {
                    throw new Exception("Ficha de estoque em uso. Tente novamente mais tarde.");
                }
                // Recorded only after the lock succeeded, so the finally block never releases a
                // lock taken by another request.
                lockedFicha = new Tuple<int, int>(ficha.IdLocalDeArmazenagem, aplicacao.IdItemDeEstoque);
                // Loads the stock sheet of this location and item at the application date; the
                // third filter argument is passed as null.
                var fichaDeEstoque = repositorio.FichasDeEstoque.ConsultaFicha(ficha.IdLocalDeArmazenagem, aplicacao.IdItemDeEstoque, null, ficha.DataDaAplicacao);
                fichaDeEstoque.Repositorio = repositorio;
                // BaixaEstoque writes the deduction into the stock sheet and returns the events it
                // produced, which are saved and published below.
                var eventos = ficha.BaixaEstoque(fichaDeEstoque, aplicacao);
                repositorio.FichasDeEstoque.SalvaFicha(fichaDeEstoque);

                // Contabiliza builds entries for the whole sheet, not just the new application.
                var lancamentos = ficha.Contabiliza();
                repositorio.LancamentosContabeis.Salva(lancamentos);
                repositorio.SubmitChanges();

                // Events are saved only when the deduction produced any, which avoids an empty
                // submit.
                if (eventos.Any()) {
                    repositorio.Eventos.SalvaEventos(eventos);
                    repositorio.SubmitChanges();
                }

                new TransacaoRealizadaService().Salva(sessionId, "FICHAS DE APLICAÇÃO DE INSUMOS", operacao, ficha.Id);
                WorkingUnit.CommitTransaction();
                // Publishing happens after a successful commit and uses the current connection's
                // database name, so subscribers never receive events from a transaction that was
                // rolled back.
                EventosService.IncluiEventos(WorkingUnit.GetDb().Connection.Database, eventos);
                return new ApiResponseMDTO { IsSucesso = true };
            }
            catch (Exception ex) {
                // One rollback undoes every SubmitChanges above, since all of them ran inside this
                // transaction.
                WorkingUnit.RollbackTransaction();
                return new ApiResponseMDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally {
                // The stock lock is released after the transaction has ended either way, then the
                // working unit is finalized.
                if (lockedFicha != null) {
                    lockControl.DesbloqueiaFicha(lockedFicha.Item1, lockedFicha.Item2);
                }
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Edits an application found by its Uid. If the crop's year and farm, the location and the
        /// date all still match its sheet, it is changed in place; otherwise it is moved to the
        /// sheet matching the new values, which is found or created. Stock is then reprocessed for
        /// the original and, when different, the new location and item, and accounting is rebuilt
        /// for each affected sheet.
        /// </summary>
        public ApiResponseMDTO AlteraAplicacaoDeInsumo(string sessionId, Stream inputStream) {
            var lockControl = new FichaDeEstoqueLockControl();
            // A list, because a change of location or item requires locks on two stock sheets.
            var lockedFichas = new List<Tuple<int, int>>();
            try {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();

                var fichas = new List<FichaDeAplicacaoDeInsumosBO>();
                var fichasDeEstoque = new List<FichaDeEstoqueBO>();

                string data = new StreamReader(inputStream).ReadToEnd();
                var evento = JsonConvert.DeserializeObject<AplicacaoDeInsumoAlterada>(data);
                var aplicacao = repositorio.FichasDeAplicacaoDeInsumos.ConsultaAplicacao(evento.UidAplicacao) 
                    ?? throw new Exception("Aplicação não encontrada.");
                aplicacao.Repositorio = repositorio;
                var fichaInicial = repositorio.FichasDeAplicacaoDeInsumos.ConsultaFicha(aplicacao.IdFicha) 
                    ?? throw new Exception("Ficha de aplicação original não encontrada.");
                fichaInicial.Repositorio = repositorio;
                fichas.Add(fichaInicial);
                // The original date, location and item are captured before any change, because the
                // original stock sheet must be locked and reprocessed with them after the
                // application has been updated.
                var dataOriginal = fichaInicial.DataDaAplicacao;
                var idLocalOriginal = fichaInicial.IdLocalDeArmazenagem;
                var idItemOriginal = aplicacao.IdItemDeEstoque;
                var usuario = repositorio.Usuarios.ConsultaUsuarioDaSessao() ?? throw new Exception("Usuário não encontrado");
                usuario.Repositorio = usuario.Repositorio ?? repositorio;
                var lavoura = repositorio.Lavouras.Consulta(evento.IdLavoura) ?? throw new Exception("Lavoura não encontrada");
                lavoura.Repositorio = lavoura.Repositorio ?? repositorio;

                // Example: same farm and crop year but a date moved from the 10th to the 12th
                // gives false, so the application moves to the sheet of the 12th.
                var permanece = lavoura.IdAnoAgricola == fichaInicial.IdAnoAgricola && lavoura.IdFazenda == fichaInicial.IdFazenda 
                    && evento.IdLocalDeArmazenagem == fichaInicial.IdLocalDeArmazenagem && evento.Data == fichaInicial.DataDaAplicacao;

                FichaDeAplicacaoDeInsumosBO fichaFinal;
                string operacao;
                if (permanece) {
                    fichaFinal = fichaInicial;
                    // The standalone instance is swapped for the one held in the sheet's
                    // Aplicacoes, so the field updates below change the object that SalvaFichas
                    // persists with the sheet.
                    aplicacao = fichaInicial.Aplicacoes.FirstOrDefault(a => a.Uid == aplicacao.Uid) 
                        ?? throw new Exception("Aplicação não consta na ficha de aplicações.");
                    operacao = "ALTERAÇÃO";
                }
                else {
                    // The application is removed by Uid from the original sheet and the same
                    // object is added to the target sheet, which keeps its Uid.
                    fichaInicial.RemoveAplicacao(aplicacao.Uid);
                    fichaFinal = repositorio.FichasDeAplicacaoDeInsumos.ConsultaFicha(lavoura.IdAnoAgricola, lavoura.IdFazenda, evento.IdLocalDeArmazenagem, evento.Data) 
                        ?? new FichaDeAplicacaoDeInsumosFactory().CriaFicha(usuario.Nome, lavoura, evento);
                    fichaFinal.Repositorio = repositorio;
                    fichaFinal.AdicionaAplicacao(aplicacao);
                    fichas.Add(fichaFinal);
                    operacao = fichaFinal.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO";
                }

                // The new values are applied after the sheet has been chosen, so the comparison
                // above still used the original sheet's data.
                aplicacao.Area = evento.Area;
                aplicacao.Dose = evento.Dose;
                aplicacao.IdFicha = fichaFinal.Id;
                aplicacao.IdItemDeEstoque = evento.IdItemDeEstoque;
                aplicacao.IdLavoura = evento.IdLavoura;
                aplicacao.QuantidadeTotal = evento.QuantidadeTotal;

                // Both sheets are saved together when the application moved; otherwise the list
                // holds only the original sheet.
                repositorio.FichasDeAplicacaoDeInsumos.SalvaFichas(fichas);
                repositorio.SubmitChanges();

                // The original (location, item) pair is always locked first. A second lock is
                // taken only when the event changes the location or the item.
                var locked = new Tuple<int, int>(idLocalOriginal, idItemOriginal);
                if (!lockControl.BloqueiaFicha(idLocalOriginal, idItemOriginal)) {
                    throw new Exception("Ficha de estoque em uso. Tente novamente mais tarde.");
                }
                lockedFichas.Add(locked);
                // Example: item changed from 5 to 7 at location 2 locks (2, 5) and then (2, 7); a
                // change of date alone takes only the first lock.
                if (evento.IdLocalDeArmazenagem != idLocalOriginal || evento.IdItemDeEstoque != idItemOriginal) {
                    locked = new Tuple<int, int>(fichaFinal.IdLocalDeArmazenagem, aplicacao.IdItemDeEstoque);
                    if (!lockControl.BloqueiaFicha(evento.IdLocalDeArmazenagem, evento.IdItemDeEstoque)) {
                        throw new Exception("Ficha de estoque em uso. Tente novamente mais tarde.");
                    }
                    lockedFichas.Add(locked);
                }
                // Stock is reprocessed from the earlier of the two dates: original 10 March and
                // new 5 March start at 5 March, so movements between the two dates are
                // recalculated as well.
                var dataProcessamento = dataOriginal < evento.Data ? dataOriginal : evento.Data;
                // The stock sheet of the original location and item.
                var ficha = repositorio.FichasDeEstoque.ConsultaFicha(idLocalOriginal, idItemOriginal, null, dataProcessamento);
                FichaDeEstoqueBO fichaPosterior = null;
                ficha.Repositorio = repositorio;
                fichasDeEstoque.Add(ficha);
                // A second stock sheet is loaded only when the location or the item differs;
                // otherwise fichaPosterior stays null and AlteraBaixaDeEstoque works on the single
                // sheet.
                if (ficha.IdLocalDeArmazenagem != evento.IdLocalDeArmazenagem || ficha.IdItemDeEstoque != aplicacao.IdItemDeEstoque) {
                    fichaPosterior = repositorio.FichasDeEstoque.ConsultaFicha(evento.IdLocalDeArmazenagem, evento.IdItemDeEstoque, null, dataProcessamento);
                    fichasDeEstoque.Add(fichaPosterior);
                    fichaPosterior.Repositorio = repositorio;
                }
                var eventos = fichaFinal.AlteraBaixaDeEstoque(ficha, fichaPosterior, aplicacao);
                repositorio.FichasDeEstoque.SalvaFichas(fichasDeEstoque);

                // The original sheet is always re-accounted; the target sheet is added only when
                // the application moved to it.
                var lancamentos = fichaInicial.Contabiliza();
                if (!permanece) {
                    lancamentos.AddRange(fichaFinal.Contabiliza());
                }
                repositorio.LancamentosContabeis.Salva(lancamentos);

                repositorio.SubmitChanges();
                if (eventos.Any()) {
                    repositorio.Eventos.SalvaEventos(eventos);
                    repositorio.SubmitChanges();
                }
                // The original sheet is always audited as ALTERAÇÃO, and a moved application adds
                // a second entry for the target sheet with INCLUSÃO or ALTERAÇÃO.
                new TransacaoRealizadaService().Salva(sessionId, "FICHAS DE APLICAÇÃO DE INSUMOS", "ALTERAÇÃO", fichaInicial.Id);
                if (!permanece) {
                    new TransacaoRealizadaService().Salva(sessionId, "FICHAS DE APLICAÇÃO DE INSUMOS", operacao, fichaFinal.Id);
                }
                WorkingUnit.CommitTransaction();
                EventosService.IncluiEventos(WorkingUnit.GetDb().Connection.Database, eventos);
                return new ApiResponseMDTO { IsSucesso = true };
            }
            catch (Exception ex) {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseMDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally {
                // Releases every lock this call acquired, including the first one when the second
                // lock request failed.
                foreach (var locked in lockedFichas) {
                    lockControl.DesbloqueiaFicha(locked.Item1, locked.Item2);
                }
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Removes an application found by Uid from its sheet, reverses its stock deduction and
        /// regenerates the sheet's accounting.
        /// </summary>
        public ApiResponseMDTO ExcluiAplicacaoDeInsumo(string sessionId, Stream inputStream) {
            var lockControl = new FichaDeEstoqueLockControl();
            var lockedFicha = null as Tuple<int, int>;
            try {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                string data = new StreamReader(inputStream).ReadToEnd();
                var evento = JsonConvert.DeserializeObject<AplicacaoDeInsumoExcluida>(data);
                var aplicacao = repositorio.FichasDeAplicacaoDeInsumos.ConsultaAplicacao(evento.UidAplicacao) 
                    ?? throw new Exception("Aplicação não encontrada.");
                aplicacao.Repositorio = repositorio;
                var ficha = repositorio.FichasDeAplicacaoDeInsumos.ConsultaFicha(aplicacao.IdFicha) 
                    ?? throw new Exception("Ficha de aplicação não encontrada.");
                ficha.Repositorio = repositorio;
                // The removal is saved and submitted before the stock lock is requested; if the
                // lock fails, the rollback restores the application.
                ficha.RemoveAplicacao(aplicacao.Uid);
                repositorio.FichasDeAplicacaoDeInsumos.SalvaFicha(ficha);
                repositorio.SubmitChanges();

                if (!lockControl.BloqueiaFicha(ficha.IdLocalDeArmazenagem, aplicacao.IdItemDeEstoque)) {
                    throw new Exception("Ficha de estoque em uso. Tente novamente mais tarde.");
                }
                // Recorded only after a successful lock so the finally block releases only what
                // this call holds.
                lockedFicha = new Tuple<int, int>(ficha.IdLocalDeArmazenagem, aplicacao.IdItemDeEstoque);
                var fichaDeEstoque = repositorio.FichasDeEstoque.ConsultaFicha(ficha.IdLocalDeArmazenagem, aplicacao.IdItemDeEstoque, null, ficha.DataDaAplicacao);
                fichaDeEstoque.Repositorio = repositorio;
                // Reverses the deduction this application made on the stock sheet and returns the
                // resulting events.
                var eventos = ficha.ExcluiBaixaDeEstoque(fichaDeEstoque, aplicacao);
                repositorio.FichasDeEstoque.SalvaFicha(fichaDeEstoque);

                // The sheet's accounting is rebuilt from its remaining applications.
                var lancamentos = ficha.Contabiliza();
                repositorio.LancamentosContabeis.Salva(lancamentos);

                if (eventos.Any()) {
                    repositorio.Eventos.SalvaEventos(eventos);
                    repositorio.SubmitChanges();
                }

                repositorio.SubmitChanges();
                // Audited as ALTERAÇÃO of the sheet, because the sheet itself remains.
                new TransacaoRealizadaService().Salva(sessionId, "FICHAS DE APLICAÇÃO DE INSUMOS", "ALTERAÇÃO", ficha.Id);
                WorkingUnit.CommitTransaction();
                // Events are published only once the commit has succeeded.
                EventosService.IncluiEventos(WorkingUnit.GetDb().Connection.Database, eventos);
                return new ApiResponseMDTO { IsSucesso = true };
            }
            catch (Exception ex) {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseMDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally {
                if (lockedFicha != null) {
                    lockControl.DesbloqueiaFicha(lockedFicha.Item1, lockedFicha.Item2);
                }
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Records a withdrawal of an input against a service order and returns the new movement's
        /// Id in Mensagem.
        /// </summary>
        public ApiResponseMDTO SalvaRetiradaDeInsumo(string sessionId, Stream inputStream) {
            try {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                string data = new StreamReader(inputStream).ReadToEnd();
                var evento = JsonConvert.DeserializeObject<RetiradaDeInsumoIncluida>(data);

                var ordem = repositorio.OrdensDeServicos.ConsultaOrdem(evento.IdOrdem);
                if (ordem == null) {
                    throw new Exception("Ordem de serviço não encontrada!");
                }
                ordem.Repositorio = repositorio;

                // BaixaEstoque on the order builds the stock movement from the event.
                var movimento = ordem.BaixaEstoque(evento);
                repositorio.MovimentosDeEstoque.SalvaMovimento(movimento);
                // Submitted before validation so the movement has an Id and counts in the balances
                // that Valida checks.
                repositorio.SubmitChanges();
                
                // If the balance check throws, the catch rolls back the movement just saved.
                repositorio.SaldosDeEstoque.Valida(movimento);

                // The accounting entry is derived from the persisted movement.
                var lancamento = ordem.ContabilizaRetiradaDeEstoque(movimento);
                repositorio.LancamentosContabeis.Salva(lancamento);
                repositorio.SubmitChanges();

                new TransacaoRealizadaService().Salva(sessionId, "ORDENS DE SERVIÇO", "RETIRADA", ordem.Id, movimento.ItemDeEstoque.Nome);
                WorkingUnit.CommitTransaction();
                // Mensagem carries the movement Id as text, for example "1532"; it is the same
                // value the exclusion methods take as IdMovimento.
                return new ApiResponseMDTO { IsSucesso = true, Mensagem = movimento.Id.ToString() };
            }
            catch (Exception ex) {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseMDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally {                
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Deletes a withdrawal movement and the accounting entries linked to it under
        /// "MovimentoDeEstoque" and the movement Id.
        /// </summary>
        public ApiResponseMDTO ExcluiRetiradaDeInsumo(string sessionId, Stream inputStream) {
            try {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();                
                var repositorio = new Repositorio();
                string data = new StreamReader(inputStream).ReadToEnd();
                var evento = JsonConvert.DeserializeObject<RetiradaDeInsumoExcluida>(data);
                // Read before deletion only to put its Historico into the audit; the
                // null-conditional means a missing movement yields an audit entry with no text
                // instead of an exception.
                var movimento = repositorio.MovimentosDeEstoque.Consulta(evento.IdMovimento);
                repositorio.MovimentosDeEstoque.ExcluiMovimento(evento.IdMovimento);
                repositorio.LancamentosContabeis.Exclui("MovimentoDeEstoque", evento.IdMovimento);
                repositorio.SubmitChanges();

                new TransacaoRealizadaService().Salva(sessionId, "ORDENS DE SERVIÇO", "EXCLUSÃO DE MOVIMENTOS", evento.IdOrdem, movimento?.Historico);
                WorkingUnit.CommitTransaction();
                // Success returns "0" in Mensagem, as there is no new movement Id to report.
                return new ApiResponseMDTO { IsSucesso = true, Mensagem = "0" };
            }
            catch (Exception ex) {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseMDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Records a return of an input to stock for a service order, mirroring the withdrawal flow
        /// with DevolveEstoque and ContabilizaDevolucaoDeEstoque, and returns the new movement's Id
        /// in Mensagem.
        /// </summary>
        public ApiResponseMDTO SalvaDevolucaoDeInsumo(string sessionId, Stream inputStream) {
            try {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                string data = new StreamReader(inputStream).ReadToEnd();
                var evento = JsonConvert.DeserializeObject<DevolucaoDeInsumoIncluida>(data);
                var ordem = repositorio.OrdensDeServicos.ConsultaOrdem(evento.IdOrdem);
                if (ordem == null) {
                    throw new Exception("Ordem de serviço não encontrada!");
                }
                ordem.Repositorio = repositorio;
                var movimento = ordem.DevolveEstoque(evento);
                repositorio.MovimentosDeEstoque.SalvaMovimento(movimento);
                // Submitted first so the movement has the Id that the accounting entry and the
                // response use.
                repositorio.SubmitChanges();
                var lancamento = ordem.ContabilizaDevolucaoDeEstoque(movimento);
                repositorio.LancamentosContabeis.Salva(lancamento);
                repositorio.SubmitChanges();

                new TransacaoRealizadaService().Salva(sessionId, "ORDENS DE SERVIÇO", "DEVOLUÇÃO", ordem.Id, movimento.ItemDeEstoque.Nome);
                WorkingUnit.CommitTransaction();
                return new ApiResponseMDTO { IsSucesso = true, Mensagem = movimento.Id.ToString() };
            }
            catch (Exception ex) {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseMDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Deletes a return movement, checks stock balances, and then removes its accounting
        /// entries.
        /// </summary>
        public ApiResponseMDTO ExcluiDevolucaoDeInsumo(string sessionId, Stream inputStream) {
            try {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                string data = new StreamReader(inputStream).ReadToEnd();
                var evento = JsonConvert.DeserializeObject<DevolucaoDeInsumoExcluida>(data);
                // Read before the delete because both the balance check and the audit entry need
                // its data after the row is gone.
                var movimento = repositorio.MovimentosDeEstoque.Consulta(evento.IdMovimento);
                repositorio.MovimentosDeEstoque.ExcluiMovimento(evento.IdMovimento);
                repositorio.SubmitChanges();
                // The balance is validated after the deletion has been submitted; a failure rolls
                // the deletion back.
                repositorio.SaldosDeEstoque.Valida(movimento);
                repositorio.LancamentosContabeis.Exclui("MovimentoDeEstoque", evento.IdMovimento);
                repositorio.SubmitChanges();
                new TransacaoRealizadaService().Salva(sessionId, "ORDENS DE SERVIÇO", "EXCLUSÃO DE MOVIMENTOS", evento.IdOrdem, movimento?.Historico);
                WorkingUnit.CommitTransaction();
                return new ApiResponseMDTO { IsSucesso = true, Mensagem = "0" };
            }
            catch (Exception ex) {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseMDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Creates a time entry when IdApontamento is 0, otherwise updates it. When it carries
        /// fuel, it also posts the fuel consumption to the stock sheet of the fueling location and
        /// fuel item and books its cost.
        /// </summary>
        public ApiResponseMDTO SalvaApontamentoDeOrdemDeServico(string sessionId, Stream inputStream) {
            var lockControl = new FichaDeEstoqueLockControl();
            var lockedFicha = null as Tuple<int, int>;
            try {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                string data = new StreamReader(inputStream).ReadToEnd();
                var evento = JsonConvert.DeserializeObject<ApontamentoDeOrdemDeServicoAtualizado>(data);
                // An IdApontamento of 0 starts a new entry; any other value must exist or the
                // request fails.
                var apontamento = evento.IdApontamento == 0 ? new OrdemDeServicoBO.ApontamentoBO() : repositorio.OrdensDeServicos.ConsultaApontamento(evento.IdApontamento);
                if (apontamento == null) {
                    throw new Exception("Apontamento não encontrado!");
                }
                apontamento.Repositorio = repositorio;
                // For an existing entry, its previous fuel movements and accounting under
                // "Apontamento de OS" are deleted when a previously set fuel or location changes,
                // or when the new quantity is zero or less. Example: fuel 3 changed to 4 deletes
                // them; a fuel that was null and is now set does not.
                if (apontamento.Id > 0) {
                    var alterouComb = apontamento.IdCombustivel != null && apontamento.IdCombustivel != evento.IdCombustivel;
                    var alterouLocalAbt = apontamento.IdLocalDeAbastecimento != null && apontamento.IdLocalDeAbastecimento != evento.IdLocalDeAbastecimento;
                    if (alterouComb || alterouLocalAbt || evento.QuantidadeDeCombustivel <= decimal.Zero) {
                        repositorio.MovimentosDeEstoque.ExcluiMovimentos("Apontamento de OS", apontamento.Id);
                        repositorio.LancamentosContabeis.Exclui("Apontamento de OS", apontamento.Id);
                        repositorio.SubmitChanges();
                    }
                }

                // Values are applied first and validated afterwards, so the rules see the new
                // data.
                apontamento.Atualiza(evento);
                apontamento.Valida();
                // Submitted so a new entry gets the Id that keys its stock item and accounting
                // below.
                repositorio.OrdensDeServicos.SalvaApontamento(apontamento);
                repositorio.SubmitChanges();

                // Inside this branch the fueling location, fuel and end time are read with .Value;
                // if any is null, the resulting exception becomes a failed response and everything
                // is rolled back.
                if (apontamento.QuantidadeDeCombustivel > decimal.Zero) {
                    if (!lockControl.BloqueiaFicha(apontamento.IdLocalDeAbastecimento.Value, apontamento.IdCombustivel.Value)) {
                        throw new Exception("Ficha de estoque do combustível em uso");
                    }
                    lockedFicha = new Tuple<int, int>(apontamento.IdLocalDeAbastecimento.Value, apontamento.IdCombustivel.Value);
                    // The stock sheet is read at the date part of the end time.
                    var fichaDeEstoque = repositorio.FichasDeEstoque.ConsultaFicha(apontamento.IdLocalDeAbastecimento.Value, apontamento.IdCombustivel.Value, null, apontamento.DataEHoraTermino.Value.Date);
                    fichaDeEstoque.Repositorio = repositorio;
                    var eventos = apontamento.BaixaEstoqueDeCombustivel(fichaDeEstoque);
                    repositorio.FichasDeEstoque.SalvaFicha(fichaDeEstoque);
                    repositorio.SubmitChanges();
                    // The lock is released as soon as the stock sheet is submitted, before
                    // accounting, and lockedFicha is cleared so the finally block does not release
                    // it a second time.
                    lockControl.DesbloqueiaFicha(fichaDeEstoque.IdLocalDeArmazenagem, fichaDeEstoque.IdItemDeEstoque);
                    lockedFicha = null;

                    // The cost is the ValorMovimento that the stock sheet recorded for this entry,
                    // or zero when it holds no item for it.
                    var custo = fichaDeEstoque.RecuperaItem("Apontamento de OS", apontamento.Id)?.ValorMovimento ?? decimal.Zero;
                    var lancamento = apontamento.ContabilizaConsumoDeCombustivel(custo);
                    repositorio.LancamentosContabeis.Salva(lancamento);
                    repositorio.SubmitChanges();

                    if (eventos.Any()) {
                        repositorio.Eventos.SalvaEventos(eventos);
                        repositorio.SubmitChanges();
                    }
                }

                // Based on the incoming IdApontamento, since apontamento.Id is already set after
                // saving a new entry.
                var operacao = evento.IdApontamento == 0 ? "INCLUSÃO" : "ALTERAÇÃO";
                new TransacaoRealizadaService().Salva(sessionId, "APONTAMENTOS EM ORDENS DE SERVIÇOS", operacao, apontamento.Id);
                WorkingUnit.CommitTransaction();
                return new ApiResponseMDTO { IsSucesso = true };
            }
            catch (Exception ex) {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseMDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally {
                if (lockedFicha != null) {
                    lockControl.DesbloqueiaFicha(lockedFicha.Item1, lockedFicha.Item2);
                }
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Deletes an entry together with its fuel movements and accounting entries under
        /// "Apontamento de OS" in a single submit; the audit is keyed by the order Id, not the
        /// entry.
        /// </summary>
        public ApiResponseMDTO ExcluiApontamentoDeOrdemDeServico(string sessionId, Stream inputStream) {
            try {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                string data = new StreamReader(inputStream).ReadToEnd();
                var evento = JsonConvert.DeserializeObject<ApontamentoDeOrdemDeServicoExcluido>(data);
                repositorio.MovimentosDeEstoque.ExcluiMovimentos("Apontamento de OS", evento.IdApontamento);
                repositorio.LancamentosContabeis.Exclui("Apontamento de OS", evento.IdApontamento);
                repositorio.OrdensDeServicos.ExcluiApontamento(evento.IdApontamento);
                repositorio.SubmitChanges();
                new TransacaoRealizadaService().Salva(sessionId, "APONTAMENTOS EM ORDENS DE SERVIÇOS", "EXCLUSÃO", evento.IdOrdem);
                WorkingUnit.CommitTransaction();
                return new ApiResponseMDTO { IsSucesso = true };
            }
            catch (Exception ex) {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseMDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Closes a service order from the mobile client. Orders linked to a purchase order are
        /// refused, and closing passes a DTO that carries only the order Id.
        /// </summary>
        public ApiResponseMDTO EncerraOrdemDeServico(string sessionId, Stream inputStream) {
            try {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                string data = new StreamReader(inputStream).ReadToEnd();
                var evento = JsonConvert.DeserializeObject<OrdemDeServicoEncerrada>(data);
                var ordem = repositorio.OrdensDeServicos.ConsultaOrdem(evento.IdOrdem);
                if (ordem == null) {
                    throw new Exception("Ordem de serviço não encontrada");
                }
                ordem.Repositorio = repositorio;
                if (ordem.IdOrdemDeCompra != null) {
                    throw new Exception("O encerramento de ordens de serviços terceirizadas deve ser realizado através do SelleZa desktop!");
                }
                ordem.Encerra(new EncerramentoDeOrdemDeServicoDTO { IdOrdemDeServico = ordem.Id });
                repositorio.OrdensDeServicos.SalvaOrdem(ordem);
                new TransacaoRealizadaService().Salva(sessionId, "ORDENS DE SERVIÇO", "ENCERRAMENTO", evento.IdOrdem);
                WorkingUnit.CommitTransaction();
                return new ApiResponseMDTO { IsSucesso = true };
            }
            catch (Exception ex) {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseMDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Adds one approval to a service order, up to the count in
        /// QUANTIDADE_DE_APROVACOES_PARA_OS. Example: with a limit of 2 and 1 existing approval,
        /// this call raises it to 2 and the next is refused.
        /// </summary>
        public ApiResponseMDTO AprovaOrdemDeServico(string sessionId, Stream inputStream) {
            try {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                var usuario = repositorio.Usuarios.ConsultaUsuarioDaSessao();
                string data = new StreamReader(inputStream).ReadToEnd();
                var evento = JsonConvert.DeserializeObject<OrdemDeServicoAprovada>(data);
                var ordem = repositorio.OrdensDeServicos.ConsultaOrdem(evento.IdOrdem);
                if (ordem == null) {
                    throw new Exception("Ordem de serviço não encontrada");
                }
                ordem.Repositorio = repositorio;
                var numeroDeAprovacoesDaOS = repositorio.ParametrosDeSistema.ValorDeParametroAsInt("QUANTIDADE_DE_APROVACOES_PARA_OS");
                if (ordem.NumeroDeAprovacoes >= numeroDeAprovacoesDaOS) {
                    throw new Exception("A ordem já contém as aprovações necessárias!");
                }
                // The order's audit history decides eligibility: a user who already created,
                // altered or approved this order, matched by user name, cannot approve it.
                var historico = repositorio.TransacoesRealizadas.ListaTransacoes("ORDENS DE SERVIÇO", evento.IdOrdem);
                if (historico.Any(t => t.NomeDoUsuario == usuario.Nome && new[] { "INCLUSÃO", "ALTERAÇÃO", "APROVAÇÃO" }.Contains(t.Operacao))) {
                    throw new Exception("Um usuário só pode aprovar cada OS uma única vez!");
                }
                // The counter is raised by exactly one per call, and the APROVAÇÃO audit entry
                // written below blocks this user from approving the same order again.
                ordem.NumeroDeAprovacoes += 1;
                repositorio.OrdensDeServicos.SalvaOrdem(ordem);
                repositorio.SubmitChanges();
                new TransacaoRealizadaService().Salva(sessionId, "ORDENS DE SERVIÇO", "APROVAÇÃO", evento.IdOrdem);
                WorkingUnit.CommitTransaction();
                return new ApiResponseMDTO { IsSucesso = true };
            }
            catch (Exception ex) {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseMDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally {
                WorkingUnit.FinalizeWork();
            }
        }
    }
}
