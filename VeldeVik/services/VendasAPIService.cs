/*
 * Exposes the sales operations as service methods: grain sales contracts, outgoing invoices (notas
 * fiscais de saída) and their NFe handling, natureza de operação records, freight, sales orders,
 * invoices payable, MDFe and CTe. Every method validates the session and works inside a
 * WorkingUnit opened for that session, reading its input from string parameters or from a JSON
 * request body. Queries go through a reader and return the serialized result in an ApiResponseDTO.
 * Writes load or create domain objects through one Repositorio, flush each step with SubmitChanges
 * inside a transaction, record an audit entry through TransacaoRealizadaService and then commit.
 * An exception inside a try that has a catch rolls back where a transaction was started and is
 * returned as Mensagem; FinalizeWork always runs in the finally block.
 */
using BusinessObjects.service;
using DataAccess.Context;
using DataAccess.Reader;
using DataTransfer.DTO;
using Domain.Financeiro;
using Domain.Administracao;
using Domain.Estoques;
using Domain.Evento;
using Domain.IRPF;
using Domain.Vendas;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.IO;
using VeldeVik.localServices;
using Domain.ContabilidadeGerencial;
using DataAccess.Cache;
using Newtonsoft.Json;
using Constants.Constants;
using Constants.VO;
using Infra.TypeExtension;

namespace VeldeVik.services
{
    /// <summary>
    /// Holds no fields, so each call depends only on its own WorkingUnit, the Repositorio it
    /// creates and its request data. The methods share one pattern: Init, then StartTransaction if
    /// writing, then the work, then Commit or Rollback, then FinalizeWork.
    /// </summary>
    public class VendasAPIService : IVendasAPIService
    {
        #region Contratos de venda

        /// <summary>
        /// Lists the grain sales contracts of one agricultural year. The year id arrives as text
        /// and is converted with ToInt before the query.
        /// </summary>
        public ApiResponseDTO ListaContratosDoAno(string sessionId, string idAnoAgricola)
        {
            // This call sits before the try, so a rejected session leaves the method as an
            // exception rather than as an error response, and FinalizeWork is not reached because
            // no WorkingUnit was opened.
            SessionController.ValidateSession(sessionId);

            try
            {
                // Init must come before any data access in the try; the reader created on the next
                // line runs inside this working unit.
                WorkingUnit.Init(sessionId);
                var dados = new ContratoDeVendaDeGraosReader().ListaContratosDoAno(idAnoAgricola.ToInt());
                // Dados carries the result as JSON text rather than as an object, so a client must
                // parse Dados after parsing the envelope.
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                // Only a read was done and no transaction was started, so a failure just becomes
                // IsSucesso false with the exception message.
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Lists contracts filtered by company, client, agricultural year and stock item. All four
        /// ids arrive as strings and are converted with ToInt in the reader call.
        /// </summary>
        public ApiResponseDTO ListaContratosDoCliente(string sessionId, string idEmpresa, string idCliente, string idAnoAgricola, string idItemDeEstoque)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var dados = new ContratoDeVendaDeGraosReader().ListaContratos(idEmpresa.ToInt(), idCliente.ToInt(), idAnoAgricola.ToInt(), idItemDeEstoque.ToInt());
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Lists the contracts whose delivery is authorized for one stock item, client and
        /// agricultural year. Parameters are passed to the reader in the same order they are
        /// received.
        /// </summary>
        public ApiResponseDTO ListaContratosComEntregaAutorizada(string sessionId, string idItemDeEstoque, string idCliente, string idAnoAgricola)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var dados = new ContratoDeVendaDeGraosReader().ListaContratosComEntregaAutorizada(idItemDeEstoque.ToInt(), idCliente.ToInt(), idAnoAgricola.ToInt());
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Lists the contracts between one company and one client, without a year or item filter.
        /// </summary>
        public ApiResponseDTO ListaContratosDaEmpresaECliente(string sessionId, string idEmpresa, string idCliente)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var dados = new ContratoDeVendaDeGraosReader().ListaContratosDaEmpresaECliente(idEmpresa.ToInt(), idCliente.ToInt());
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Lists delivery confirmations. The filter is not taken from URL parameters; it is read
        /// from the JSON request body.
        /// </summary>
        public ApiResponseDTO ListaConfirmacoesDeEntrega(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // The whole body is read as text and deserialized into the filter DTO; malformed
                // JSON throws inside the try and comes back as an error response.
                var filtro = JsonConvert.DeserializeObject<FiltroDeConfirmacoesDeEntregaDTO>(new StreamReader(inputStream).ReadToEnd());
                var dados = new ConfirmacoesDeEntregaReader().ListaConfirmacoes(filtro);
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        #endregion

        #region Notas fiscais de venda

        /// <summary>
        /// Lists outgoing invoices. The reader gets its filter deserialized from the JSON body,
        /// following the same pattern as the delivery confirmations query.
        /// </summary>
        public ApiResponseDTO ListaNotasFiscaisDeSaida(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var filtro = JsonConvert.DeserializeObject<FiltroDeNotasFiscaisDeSaidaDTO>(new StreamReader(inputStream).ReadToEnd());
                var dados = new NotasFiscaisDeSaidaReader().ListaNotas(filtro);
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Creates or updates an outgoing invoice and posts everything that follows from it. For an
        /// edit it first removes the previous accounting entries and stock movements. It then
        /// numbers new notes, turns duplicata changes into an approval request, saves the note,
        /// moves stock under card locks, posts accounting by note type and settles receivable
        /// forecasts. Finally it writes the audit entry, commits, and dispatches the stock events
        /// after the commit. Any exception rolls back every step.
        /// </summary>
        public ApiResponseDTO SalvaNotaFiscalDeSaida(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            // Declared outside the try so the events produced while stock is moved remain
            // available after the commit, where they are dispatched.
            List<EventoBO> eventos = null;
            // The lock controller and the locked keys live outside the try so the finally block
            // can release the stock cards however the method exits.
            var lockControl = new FichaDeEstoqueLockControl();
            List<FichaDeEstoqueBO.Chave> chavesBloqueadas = null;

            try
            {
                WorkingUnit.Init(sessionId);
                // All steps below share this transaction. Each SubmitChanges flushes its changes,
                // but nothing is committed until the call at the end, so a failure at any step
                // undoes the whole save.
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                var usuario = SessionController.GetSession(sessionId).Usuario;
                var dados = JsonConvert.DeserializeObject<NotaFiscalDeSaidaDTO>(new StreamReader(inputStream).ReadToEnd());

                // For an existing note (Id above zero) the earlier accounting is removed so the
                // steps below can post it again from the current data. A new note (Id 0) has
                // nothing to remove.
                if (dados.Id > 0)
                {
                    // The main entry is loaded and checked with ValidaAnoAgricola before its
                    // deletion, so an exception from that check stops the save before any entry is
                    // removed.
                    var lancamento = repositorio.LancamentosContabeis.Consulta("Nota Fiscal de Saída", dados.Id);

                    if (lancamento != null)
                    {
                        lancamento.Repositorio = repositorio;
                        lancamento.ValidaAnoAgricola();
                        repositorio.LancamentosContabeis.Exclui("Nota Fiscal de Saída", dados.Id);
                    }

                    // The stock write-off and direct shipment entries are deleted without a prior
                    // lookup. The posting steps below recreate them only when the saved note still
                    // qualifies.
                    repositorio.LancamentosContabeis.Exclui("Baixa de Estoque NF Saída", dados.Id);
                    repositorio.LancamentosContabeis.Exclui("Embarque Direto NF Saída", dados.Id);
                }

                if (dados.Id > 0)
                {
                    // The old stock movements are removed and flushed before the note is loaded
                    // and reposted, so the new postings do not stack on top of the previous ones.
                    repositorio.MovimentosDeEstoque.ExcluiMovimentos("Nota Fiscal de Saída", dados.Id);
                    repositorio.SubmitChanges();
                }

                // IdInscricaoEstadual.Value throws InvalidOperationException when the DTO has no
                // inscription; that happens inside the try and comes back as an error response.
                var inscricaoEstadual = repositorio.InscricoesEstaduais.Consulta(dados.IdInscricaoEstadual.Value);

                if (inscricaoEstadual == null)
                {
                    throw new Exception("Inscrição estadual não encontrada!");
                }

                inscricaoEstadual.Repositorio = repositorio;

                // Only a new note under an inscription with automatic numbering receives a number:
                // the highest stored number for that inscription plus one. For example, 347 gives
                // "348". An edited note keeps the number sent by the client.
                if (dados.Id == 0 && inscricaoEstadual.IsNumeracaoAutomatica)
                {
                    dados.NumeroNotaFiscal = (repositorio.NotasFiscaisDeSaida.ConsultaNumeroDaUltimaNota(inscricaoEstadual.Id) + 1).ToString();
                }

                // Id 0 builds a new business object. Any other Id loads the stored note, and a
                // missing one stops the save with the not-found message.
                var notaFiscal = dados.Id == 0 ? new NotaFiscalDeSaidaBO() : repositorio.NotasFiscaisDeSaida.Consulta(dados.Id);

                if (notaFiscal == null)
                {
                    throw new Exception("Nota fiscal não encontrada!");
                }

                notaFiscal.Repositorio = repositorio;

                // A change to the duplicatas is not applied here. It is turned into an approval
                // record, and a second request is refused while another one for the same note is
                // still pending.
                if (dados.AlteracaoDeDuplicatas != null)
                {
                    var aprovacoesPendentes = repositorio.Aprovacoes.ListaAprovacoesPendentes(OperacaoAAprovarVO.AlteracaoDeDuplicatasDeNFDeVenda.Codigo, notaFiscal.Id);

                    if (aprovacoesPendentes.Any())
                    {
                        throw new Exception("Alteração de vencimento não permitida porque há outra solicitação pendente para o mesmo documento!");
                    }

                    // The approval is built from the note's company, the requesting user and the
                    // requested change. It is flushed in the same transaction, so it disappears if
                    // the save fails later.
                    var aprovacao = new AprovacaoBuilder().GeraAlteracaoDeDuplicatasDeNFDeVenda(notaFiscal.IdEmpresa, usuario.Id, dados.AlteracaoDeDuplicatas);
                    repositorio.Aprovacoes.IncluiAprovacao(aprovacao);
                    repositorio.SubmitChanges();
                }

                // Atualiza copies the DTO onto the note and Valida checks it before anything is
                // written. The flush after Salva gives a new note the Id that the stock,
                // accounting and audit steps below rely on.
                notaFiscal.Atualiza(dados);
                notaFiscal.Valida();
                repositorio.NotasFiscaisDeSaida.Salva(notaFiscal);
                repositorio.SubmitChanges();

                // Stock is moved only for items that name a storage location. A note with no such
                // item skips locking and stock posting entirely.
                if (notaFiscal.ItensComIndicacaoDeLocalDeArmazenagem.Any())
                {
                    // Items without IdItem are skipped. The rest are grouped by location, item and
                    // lot so each stock card appears once. For example, items (L1, I5, lot A),
                    // (L1, I5, lot A) and (L2, I5, no lot) give two keys.
                    var chaves = notaFiscal.ItensComIndicacaoDeLocalDeArmazenagem
                                           .Where(i => i.IdItem != null)
                                           .GroupBy(i => new { IdLocal = i.IdLocalDeArmazenagem.Value, IdItem = i.IdItem.Value, i.IdLote })
                                           .Select(grupo => new FichaDeEstoqueBO.Chave
                                           {
                                               IdLocalDeArmazenagem = grupo.Key.IdLocal,
                                               IdItemDeEstoque = grupo.Key.IdItem,
                                               IdLote = grupo.Key.IdLote
                                           })
                                           .ToList();

                    // When the cards cannot be locked the save stops with a retry message.
                    // chavesBloqueadas is still null at that point, so the finally block releases
                    // nothing for this call.
                    if (!lockControl.BloqueiaFichas(chaves))
                    {
                        throw new Exception("Ficha(s) de estoque em uso. Aguarde alguns segundos e tente novamente!");
                    }

                    // From here on the finally block releases these keys on every exit path.
                    chavesBloqueadas = chaves;

                    // The cards are loaded for the locked keys as of the note's exit date.
                    var fichas = repositorio.FichasDeEstoque.ListaFichas(chaves, notaFiscal.DataDeSaida);

                    // The loaded cards are associated with this repositorio before they are
                    // changed and saved through it.
                    repositorio.Associa(fichas);

                    // An outgoing note takes stock out of the cards and may produce events. Any
                    // other note puts stock back in, through new movements and their accounting
                    // entry.
                    if (notaFiscal.IsSaida)
                    {
                        eventos = notaFiscal.GeraSaidasDeEstoque(fichas);
                        repositorio.FichasDeEstoque.SalvaFichas(fichas);
                        repositorio.SubmitChanges();
                        // The cards are released as soon as their changes are flushed, while the
                        // rest of the save goes on. The finally block calls DesbloqueiaFichas for
                        // the same keys once more.
                        lockControl.DesbloqueiaFichas(chaves);

                        // The events are stored in this transaction. They are dispatched only
                        // after the commit, further below.
                        if (eventos.Any())
                        {
                            repositorio.Eventos.SalvaEventos(eventos);
                            repositorio.SubmitChanges();
                        }
                    }
                    else
                    {
                        // Entry movements are saved and flushed before
                        // ContabilizaEntradasEmEstoque builds the accounting entry for them.
                        var movimentos = notaFiscal.GeraEntradasEmEstoque();
                        repositorio.MovimentosDeEstoque.SalvaMovimentos(movimentos);
                        repositorio.SubmitChanges();

                        var lancamentoBaixa = notaFiscal.ContabilizaEntradasEmEstoque();
                        repositorio.LancamentosContabeis.Salva(lancamentoBaixa);
                        repositorio.SubmitChanges();
                        lockControl.DesbloqueiaFichas(chaves);
                    }
                }

                // Direct shipment accounting applies only when the natureza de operação is
                // contabilizável and some item names a lavoura de origem. An outgoing note posts
                // the shipment; any other note posts its return.
                if (notaFiscal.NaturezaDeOperacao.IsContabilizavel && notaFiscal.ItensComIndicacaoDeLavouraDeOrigem.Any())
                {
                    if (notaFiscal.IsSaida)
                    {
                        var lancamentoEmbarquedireto = notaFiscal.ContabilizaEmbarqueDireto();
                        repositorio.LancamentosContabeis.Salva(lancamentoEmbarquedireto);
                        repositorio.SubmitChanges();
                    }
                    else
                    {
                        var lancamentoDevolucaoEmbarqueDireto = notaFiscal.ContabilizaDevolucaoDeEmbarqueDireto();
                        repositorio.LancamentosContabeis.Salva(lancamentoDevolucaoEmbarqueDireto);
                        repositorio.SubmitChanges();
                    }
                }

                // Chooses the main accounting entry. Outgoing notes post either a sale or a
                // purchase return. Other notes post entries only when IsEntrada holds and the
                // natureza is contabilizável.
                if (notaFiscal.IsSaida)
                {
                    // True when the system parameter holds the PelaNota mode.
                    var contabilizaConsolidadoNoFaturamento = repositorio.ParametrosDeSistema.ValorDeParametroAsInt("MODO_CONTABILIZACAO_VENDAS_COM_FATURAMENTO_CONSOLIDADO") == ModosDeContabilizacaoDasVendas.PelaNota;
                    // A sale is posted for a contabilizável note that is not a return, provided it
                    // is an invoice note or the PelaNota mode is set. For example, a note with
                    // IsNotaFiscalFatura false posts a sale only when the parameter holds
                    // PelaNota.
                    if (notaFiscal.NaturezaDeOperacao.IsContabilizavel && ((notaFiscal.IsNotaFiscalFatura || contabilizaConsolidadoNoFaturamento) && !notaFiscal.IsDevolucao))
                    {
                        var lancamentoVenda = notaFiscal.ContabilizaVenda();
                        repositorio.LancamentosContabeis.Salva(lancamentoVenda);
                        repositorio.SubmitChanges();
                    }
                    else if (notaFiscal.IsDevolucao && !notaFiscal.IsDevolucaoDeAtivoImobilizado && (notaFiscal.NaturezaDeOperacao.IsContabilizavel || notaFiscal.ItensComIndicacaoDeLocalDeArmazenagem.Any()))
                    {
                        var lancamentoDevolucao = notaFiscal.ContabilizaDevolucaoDeCompra();
                        repositorio.LancamentosContabeis.Salva(lancamentoDevolucao);
                        repositorio.SubmitChanges();
                    }
                }
                else if (notaFiscal.IsEntrada && notaFiscal.NaturezaDeOperacao.IsContabilizavel)
                {
                    var lancamentoEntrada = notaFiscal.ContabilizaEntradas();
                    repositorio.LancamentosContabeis.Salva(lancamentoEntrada);
                    repositorio.SubmitChanges();
                }

                // Only duplicatas that name both a forecast and a settlement mode act on
                // receivable forecasts. A null list is treated as empty.
                var duplicatas = dados.Duplicatas == null
                               ? new List<NotaFiscalDeSaidaDTO.DuplicataDTO>()
                               : dados.Duplicatas.Where(d => d.IdPrevisao != null && d.FormaDeBaixaDaPrevisao != null).ToList();
                // Distinct Ids keep the lookup to one query per forecast, even when several
                // duplicatas point at the same one.
                var idsPrevisoes = duplicatas.Select(d => d.IdPrevisao.Value).Distinct().ToList();
                var idsExclusao = new List<int>();

                if (idsPrevisoes.Any())
                {
                    // The forecasts are indexed by Id. Entries removed from this dictionary are
                    // deleted; the entries still in it at the end are saved.
                    var previsoes = repositorio.ContasAReceber.Lista(idsPrevisoes).ToDictionary(p => p.Id);

                    foreach (var duplicata in duplicatas)
                    {
                        // A duplicata pointing at a forecast that is not in the dictionary stops
                        // the save. This includes a forecast already removed by an earlier
                        // duplicata in this loop.
                        if (!previsoes.ContainsKey(duplicata.IdPrevisao.Value))
                        {
                            throw new Exception(string.Format("Previsão {0} não encontrada!", duplicata.IdPrevisao.Value));
                        }

                        var previsao = previsoes[duplicata.IdPrevisao.Value];

                        // A forecast of type "Titulo" can no longer be settled from the note, so
                        // the whole save is refused.
                        if (previsao.Tipo == "Titulo")
                        {
                            throw new Exception(string.Format("A previsão {0} não poderá ser baixada por já foi convertida em título!", duplicata.IdPrevisao.Value));
                        }
                        else if (duplicata.FormaDeBaixaDaPrevisao == "Excluir")
                        {
                            idsExclusao.Add(previsao.Id);
                            previsoes.Remove(duplicata.IdPrevisao.Value);
                        }
                        else if (duplicata.FormaDeBaixaDaPrevisao == "Atualizar o valor")
                        {
                            previsao.ValorPrincipal -= duplicata.Valor;

                            if (previsao.ValorPrincipal <= 0)
                            {
                                idsExclusao.Add(previsao.Id);
                                previsoes.Remove(duplicata.IdPrevisao.Value);
                            }
                        }
                    }

                    // Each Id is sent once to the delete.
                    if (idsExclusao.Any())
                    {
                        repositorio.ContasAReceber.Exclui(idsExclusao.Distinct().ToList());
                    }

                    // The forecasts still present are saved back, whether their value changed or
                    // their settlement mode matched neither branch above.
                    if (previsoes.Values.Any())
                    {
                        repositorio.ContasAReceber.Salva(previsoes.Values);
                    }

                    repositorio.SubmitChanges();
                }

                // The audit type is taken from the Id the client sent, before that Id is
                // overwritten with the saved one further down.
                var tipoMovimento = dados.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO";
                new TransacaoRealizadaService().Salva(sessionId, "NOTAS FISCAIS DE SAÍDA", tipoMovimento, notaFiscal.Id);

                // All postings, forecast changes and the audit entry become permanent together
                // here.
                WorkingUnit.CommitTransaction();

                // The events are dispatched to the session's database only after the commit, so
                // they describe stock changes that have been kept.
                if (eventos != null && eventos.Any())
                {
                    EventosService.IncluiEventos(WorkingUnit.GetDb().Connection.Database, eventos);
                }

                // The response returns the request data with the stored Id and TimeStamp, so a
                // later save by the client works on the record written here.
                dados.Id = notaFiscal.Id;
                dados.TimeStamp = notaFiscal.TimeStamp;
                return new ApiResponseDTO() { IsSucesso = true, Dados = JsonConvert.SerializeObject(dados) };
            }
            catch (Exception ex)
            {
                // Undoes every step that was flushed since StartTransaction: deleted entries,
                // movements, the note, stock cards, approvals and forecasts.
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally
            {
                // A failed save must not leave the cards it locked held until the lock expires.
                if (chavesBloqueadas != null)
                {
                    lockControl.DesbloqueiaFichas(chavesBloqueadas);
                }
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Records a request to approve a sale to a defaulting client. It only creates an approval
        /// record, and it refuses the request while another one for the same origin document is
        /// still pending.
        /// </summary>
        public ApiResponseDTO SalvaSolicitacaoDeVendaAInadimplente(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                var usuario = SessionController.GetSession(sessionId).Usuario;
                var dados = JsonConvert.DeserializeObject<VendaAInadimplenteDTO>(new StreamReader(inputStream).ReadToEnd());
                var aprovacoesPendentes = repositorio.Aprovacoes.ListaAprovacoesPendentes(OperacaoAAprovarVO.VendaAInadimplente.Codigo, dados.IdOrigem);

                if (aprovacoesPendentes.Any())
                {
                    throw new Exception("Há outra solicitação pendente para o mesmo documento!");
                }

                // The approval is built from the requesting user and the request data. It takes
                // effect only when approved elsewhere.
                var aprovacao = new AprovacaoBuilder().GeraSolicitacaoDeVendaAInadimplente(usuario.Id, dados);
                repositorio.Aprovacoes.IncluiAprovacao(aprovacao);
                repositorio.SubmitChanges();

                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { IsSucesso = true };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Returns the full item report of outgoing invoices for the filter sent in the JSON body.
        /// </summary>
        public ApiResponseDTO RelatorioDeItens(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var filtro = JsonConvert.DeserializeObject<FiltroDoRelatorioDeItensDeNotasFiscaisDeSaidaDTO>(new StreamReader(inputStream).ReadToEnd());
                var dados = new RelatorioDeItensDeNotasFiscaisDeSaidaReader().QueryRelatorioCompleto(filtro);
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Returns one outgoing invoice by the id given as text.
        /// </summary>
        public ApiResponseDTO ConsultaNotaFiscalDeSaida(string sessionId, string idNota)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var dados = new NotaFiscalDeSaidaReader().Consulta(idNota.ToInt());
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Applies an NFe cancellation event to a stored note and records the change in the audit
        /// trail with a fixed description.
        /// </summary>
        public ApiResponseDTO RegistraCancelamentoDeNFe(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                var evento = JsonConvert.DeserializeObject<NotaFiscalDeSaidaDTO.EventoDTO>(new StreamReader(inputStream).ReadToEnd());
                var notaFiscal = repositorio.NotasFiscaisDeSaida.Consulta(evento.IdNota);

                if (notaFiscal == null)
                {
                    throw new Exception("Nota fiscal não encontrada!");
                }

                notaFiscal.Repositorio = repositorio;
                // The domain object applies the event; the service only loads, saves and audits.
                notaFiscal.RegistraCancelamentoDeNFe(evento);

                repositorio.NotasFiscaisDeSaida.Salva(notaFiscal);
                repositorio.SubmitChanges();
                new TransacaoRealizadaService().Salva(sessionId, "NOTAS FISCAIS DE SAÍDA", "ALTERAÇÃO", evento.IdNota, "Registrou cancelamento de NFe");

                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { IsSucesso = true };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Builds the NFe XML for a stored note and returns it as a serialized string. Nothing is
        /// saved, so no transaction is started.
        /// </summary>
        public ApiResponseDTO GeraXmlDeNFeDeSaidaEnvio(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var repositorio = new Repositorio();
                var idNotaFiscal = JsonConvert.DeserializeObject<int>(new StreamReader(inputStream).ReadToEnd());
                var notaFiscal = repositorio.NotasFiscaisDeSaida.Consulta(idNotaFiscal);

                if (notaFiscal == null)
                {
                    throw new Exception("Nota fiscal não encontrada!");
                }

                notaFiscal.Repositorio = repositorio;

                string cpfCnpjContabilista = null;

                // An accountant's document goes into the XML when the system parameter asks for
                // one or when the emitter's inscription is in the state "BA".
                if (repositorio.ParametrosDeSistema.ValorDeParametroAsBool("AUTORIZAR_CONTABILISTA_NFE") || notaFiscal.InscricaoEstadual.Endereco.Municipio.Estado.Sigla == "BA")
                {
                    var contabilistas = repositorio.Contabilistas.ListaContabilistas();

                    // In "BA" an accountant is mandatory. Under the parameter alone an empty list
                    // is accepted and the XML is built without one.
                    if (!contabilistas.Any() && notaFiscal.InscricaoEstadual.Endereco.Municipio.Estado.Sigla == "BA")
                    {
                        throw new Exception("Contabilista responsável não cadastado!");
                    }

                    var contabilista = contabilistas.FirstOrDefault();
                    // The first accountant is used, with the CNPJ preferred and the CPF used when
                    // the CNPJ is blank. For example, a blank Cnpj and Cpf "X" give "X"; no
                    // accountant gives null.
                    cpfCnpjContabilista = string.IsNullOrWhiteSpace(contabilista?.Cnpj) ? contabilista?.Cpf : contabilista.Cnpj;
                }

                // The NFe service must be initialized with the emitter's company and inscription
                // before it loads the note and generates the XML.
                var nfeService = new NFeService(repositorio);

                nfeService.InicializaComponente(notaFiscal.Empresa, notaFiscal.InscricaoEstadual);
                nfeService.CarregaNota(notaFiscal, cpfCnpjContabilista);
                string result = nfeService.GeraXml();

                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(result), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Sends a previously generated NFe XML for a stored note and records the result. It checks
        /// the note's state, date and required data first. An authorization stores the returned XML
        /// and access key; a rejection is recorded. A batch that is not accepted rolls everything
        /// back.
        /// </summary>
        public ApiResponseDTO TransmiteNFe(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                // Collects the return status, message and, on authorization, the access key and
                // XML sent back to the client.
                var resultado = new RetornoSefazDTO();
                var dados = JsonConvert.DeserializeObject<EnvelopeArquivoXmlDTO>(new StreamReader(inputStream).ReadToEnd());
                var notaFiscal = repositorio.NotasFiscaisDeSaida.Consulta(dados.Id);

                if (notaFiscal == null)
                {
                    throw new Exception("Nota fiscal não encontrada!");
                }

                notaFiscal.Repositorio = repositorio;

                // A note already sent is refused so it is not transmitted twice.
                if (notaFiscal.SituacaoNFe == "Enviada")
                {
                    throw new Exception("Nota já transmitida!");
                }

                List<string> situacoesEmQueNaoPodeSerTransmitida = new List<string>() { "Autorizada", "Cancelada" };
                // Authorized and cancelled notes cannot be transmitted again.
                if (situacoesEmQueNaoPodeSerTransmitida.Contains(notaFiscal.SituacaoNFe))
                {
                    throw new Exception("Operação não permitida para nota " + notaFiscal.SituacaoNFe.ToLower() + "!");
                }

                // A note whose emission date is more than seven days before today, as measured by
                // DiferencaEmDias, is refused. For example, a value of 8 stops the call.
                if (notaFiscal.DataDeEmissao.Date.DiferencaEmDias(DateTime.Today) > 7)
                {
                    throw new Exception("Operação não permitida para notas com data de emissão anterior a 7 dias!");
                }

                // When IBS/CBS is enabled by parameter, every item must carry it; one item without
                // it refuses the whole note.
                if (repositorio.ParametrosDeSistema.ValorDeParametroAsBool("IBS_CBS_HABILITADO_NFE"))
                {
                    var itemSemIbsCbs = notaFiscal.Itens.Any(i => i.IbsCbs == null);
                    if (itemSemIbsCbs)
                    {
                        throw new Exception("IBS/CBS não informado!");
                    }
                }

                // Emitter and recipient data are checked before transmission so that missing data
                // is reported with a specific message.
                if (!notaFiscal.IdInscricaoEstadual.HasValue)
                {
                    throw new Exception("Inscrição estadual do emitente não informada!");
                }

                if (notaFiscal.InscricaoEstadual == null)
                {
                    throw new Exception("Inscrição estadual do emitente não encontrada!");
                }

                if (!notaFiscal.InscricaoEstadual.IsEmissaoDeNFeHabilitada)
                {
                    throw new Exception("Inscrição estadual não habilitada para emissão de NFe!");
                }

                if (notaFiscal.Empresa.CodigoRegimeTributario == RegimeTributarioVO.NaoDefinido.Codigo)
                {
                    throw new Exception("Regime tributário do emitente não definido!");
                }

                if (string.IsNullOrEmpty(notaFiscal.Cliente.Numero))
                {
                    throw new Exception("Endereço do cliente não contém o número!");
                }

                if (string.IsNullOrEmpty(notaFiscal.Cliente.Bairro))
                {
                    throw new Exception("Bairro do destinatário não informado!");
                }

                var nfeService = new NFeService(repositorio);

                nfeService.InicializaComponente(notaFiscal.Empresa, notaFiscal.InscricaoEstadual);
                // Only the XML received from the client is sent; the note is not regenerated here.
                var retEnviNFe = nfeService.TransmiteNFe(dados.ArquivoXml);

                // Any batch status other than "104" is returned as a failed result inside a
                // successful envelope, after rolling back. Nothing about the attempt is stored.
                if (retEnviNFe.cStat != "104")
                {
                    resultado.IsSucesso = false;
                    resultado.CStat = retEnviNFe.cStat;
                    resultado.XMotivo = retEnviNFe.xMotivo;

                    WorkingUnit.RollbackTransaction();
                    return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(resultado), IsSucesso = true };
                }

                // The protocol of the individual note is taken from the batch return.
                var protNFe = retEnviNFe.Item as Infra.NFe.Types.RetEnviNFe.TProtNFe;

                // Status "100" takes the authorization path. Any other status is stored as a
                // rejection of the note.
                if (protNFe.infProt.cStat == "100")
                {
                    // The authorized XML is fetched by access key so it can be stored with the
                    // note and returned to the client.
                    var arquivoXml = nfeService.ConsultaXml(protNFe.infProt.chNFe);

                    var evento = new NotaFiscalDeSaidaDTO.EventoDTO()
                    {
                        ArquivoXml = arquivoXml,
                        ChaveDeAcesso = protNFe.infProt.chNFe,
                        CodigoSituacao = protNFe.infProt.cStat,
                        DataEHora = DateTime.Now,
                        IdNota = notaFiscal.Id,
                        NomeEvento = protNFe.infProt.xMotivo,
                        NumeroProtocolo = protNFe.infProt.nProt
                    };

                    // The authorization event updates the note, which is saved and then audited in
                    // the same transaction.
                    notaFiscal.RegistraAutorizacaoDeUsoDeNFe(evento);
                    repositorio.NotasFiscaisDeSaida.Salva(notaFiscal);
                    repositorio.SubmitChanges();
                    new TransacaoRealizadaService().Salva(sessionId, "NOTAS FISCAIS DE SAÍDA", "ALTERAÇÃO", notaFiscal.Id, "Registrou autorização de uso de NFe");

                    resultado.IsSucesso = true;
                    resultado.CStat = protNFe.infProt.cStat;
                    resultado.XMotivo = protNFe.infProt.xMotivo;
                    resultado.ChaveDeAcesso = protNFe.infProt.chNFe;
                    resultado.ArquivoXml = arquivoXml;
                }
                else
                {
                    var evento = new NotaFiscalDeSaidaDTO.EventoDTO()
                    {
                        CodigoSituacao = protNFe.infProt.cStat,
                        DataEHora = DateTime.Now,
                        IdNota = notaFiscal.Id,
                        NomeEvento = protNFe.infProt.xMotivo,
                        NumeroProtocolo = protNFe.infProt.nProt
                    };

                    // A rejection is also committed, so the note keeps a record of the refused
                    // attempt together with its status and reason.
                    notaFiscal.RegistraRejeicaoDeNFe(evento);
                    repositorio.NotasFiscaisDeSaida.Salva(notaFiscal);
                    repositorio.SubmitChanges();
                    new TransacaoRealizadaService().Salva(sessionId, "NOTAS FISCAIS DE SAÍDA", "ALTERAÇÃO", notaFiscal.Id, "Registrou rejeição de NFe");

                    resultado.IsSucesso = false;
                    resultado.CStat = protNFe.infProt.cStat;
                    resultado.XMotivo = protNFe.infProt.xMotivo;
                }

                // The envelope reports IsSucesso true whenever the transmission completed; the
                // authorization outcome is carried in the serialized result.
                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(resultado), IsSucesso = true };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Renders a DANFE preview from XML freshly generated from the note's current data. It runs
        /// no state checks, so it works for notes never transmitted. The PDF bytes go in
        /// DadosAsByteArray.
        /// </summary>
        public ApiResponseDTO GeraDanfePreview(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var repositorio = new Repositorio();
                var idNotaFiscal = JsonConvert.DeserializeObject<int>(new StreamReader(inputStream).ReadToEnd());
                var notaFiscal = repositorio.NotasFiscaisDeSaida.Consulta(idNotaFiscal);

                if (notaFiscal == null)
                {
                    throw new Exception("Nota fiscal não encontrada!");
                }

                notaFiscal.Repositorio = repositorio;

                var nfeService = new NFeService(repositorio);

                nfeService.InicializaComponente(notaFiscal.Empresa, notaFiscal.InscricaoEstadual);
                // No accountant document is passed; the preview XML is built without it.
                nfeService.CarregaNota(notaFiscal, null);
                var xml = nfeService.GeraXml();

                var result = nfeService.GeraDanfePreview(xml, notaFiscal.Empresa.Logotipo);

                return new ApiResponseDTO() { DadosAsByteArray = result, IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Renders the DANFE for a transmitted note from its stored XML, so the document matches
        /// what was authorized rather than the current data.
        /// </summary>
        public ApiResponseDTO GeraDanfe(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var repositorio = new Repositorio();
                var idNotaFiscal = JsonConvert.DeserializeObject<int>(new StreamReader(inputStream).ReadToEnd());
                var notaFiscal = repositorio.NotasFiscaisDeSaida.Consulta(idNotaFiscal);

                if (notaFiscal == null)
                {
                    throw new Exception("Nota fiscal não encontrada!");
                }

                notaFiscal.Repositorio = repositorio;

                // A note with no NFe state gets its own message before the general state check
                // below.
                if (notaFiscal.SituacaoNFe == null)
                {
                    throw new Exception("Operação não permitida para nota não transmitida!");
                }

                // Only authorized or cancelled notes may be printed.
                List<string> situacoesEmQueADanfeEhPermitida = new List<string>() { "Autorizada", "Cancelada" };
                if (!situacoesEmQueADanfeEhPermitida.Contains(notaFiscal.SituacaoNFe))
                {
                    throw new Exception("Operação não permitida para esta nota!");
                }

                // The XML stored at authorization is used as it is, and a note without one is
                // refused.
                string xml = new NotaFiscalDeSaidaReader().ConsultaArquivoXml(notaFiscal.Id);
                if (xml == null)
                {
                    throw new Exception("Arquivo xml da nota fiscal não encontrado!");
                }

                var nfeService = new NFeService(repositorio);

                nfeService.InicializaComponente(notaFiscal.Empresa, notaFiscal.InscricaoEstadual);
                // The note is still loaded into the NFe service before the DANFE is rendered.
                nfeService.CarregaNota(notaFiscal, null);

                var result = nfeService.GeraDanfe(xml, notaFiscal.Empresa.Logotipo);

                return new ApiResponseDTO() { DadosAsByteArray = result, IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Returns the sales report between two dates given as text.
        /// </summary>
        public ApiResponseDTO RelatorioDeVendas(string sessionId, string dataInicial, string dataFinal)
        {
            try
            {
                // Unlike the other methods, validation runs inside the try. A rejected session
                // therefore comes back as an error response, and FinalizeWork runs even though
                // Init was never reached.
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);

                // ToDateTime().Value throws when a date string cannot be converted, which ends in
                // the error response.
                var dados = new RelatorioDeVendasReader().Consulta(dataInicial.ToDateTime().Value, dataFinal.ToDateTime().Value);
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        #endregion

        #region Natureza de operação

        /// <summary>
        /// Lists all natureza de operação records, without a filter.
        /// </summary>
        public ApiResponseDTO ListaNaturezasDeOperacoes(string sessionId)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var dados = new NaturezaDeOperacaoReader().Lista();
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Returns one natureza de operação by the id given as text.
        /// </summary>
        public ApiResponseDTO ConsultaNaturezaDeOperacao(string sessionId, string idNatureza)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var dados = new NaturezaDeOperacaoReader().Consulta(idNatureza.ToInt());
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Creates a natureza de operação when the sent Id is 0, otherwise updates the stored one.
        /// The response carries its Identificador.
        /// </summary>
        public ApiResponseDTO SalvaNaturezaDeOperacao(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                var dados = JsonConvert.DeserializeObject<NaturezaDeOperacaoDTO>(new StreamReader(inputStream).ReadToEnd());
                var natureza = dados.Id == 0 ? new NaturezaDeOperacaoBO() : repositorio.NaturezasDeOperacoes.Consulta(dados.Id);

                if (natureza == null)
                {
                    throw new Exception("Natureza de operação não encontrada!");
                }

                natureza.Atualiza(dados);
                repositorio.NaturezasDeOperacoes.Salva(natureza);
                repositorio.SubmitChanges();
                // The audit type is chosen from the sent Id, so an Id of 0 is logged as an
                // inclusion.
                new TransacaoRealizadaService().Salva(sessionId, "NATUREZAS DE OPERAÇÕES", dados.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO", natureza.Id);

                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { IsSucesso = true, Dados = JsonConvert.SerializeObject(natureza.Identificador) };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Deletes a natureza de operação whose id is the whole JSON body, then audits the
        /// deletion.
        /// </summary>
        public ApiResponseDTO ExcluiNaturezaDeOperacao(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                var idNatureza = JsonConvert.DeserializeObject<int>(new StreamReader(inputStream).ReadToEnd());

                repositorio.NaturezasDeOperacoes.Exclui(idNatureza);
                repositorio.SubmitChanges();
                new TransacaoRealizadaService().Salva(sessionId, "NATUREZAS DE OPERAÇÕES", "EXCLUSÃO", idNatureza);

                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { IsSucesso = true };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        #endregion

        #region Fretes

        /// <summary>
        /// Lists sales freight. The two flags arrive as text and are converted with ToBool.
        /// </summary>
        public ApiResponseDTO ListaFretesDeVendas(string sessionId, string incluirFretesALiquidar, string incluirFretesLiquidados)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // This method has no catch, so an exception from the reader leaves the method
                // after FinalizeWork instead of becoming an error response.
                var dados = new FretesDeVendasReader().ListaFretes(incluirFretesALiquidar.ToBool(), incluirFretesLiquidados.ToBool());
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Lists the freight records for a list of CTe ids sent as a JSON array.
        /// </summary>
        public ApiResponseDTO ListaFretesDeVendasIdentificados(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var idCTes = JsonConvert.DeserializeObject<List<int>>(new StreamReader(inputStream).ReadToEnd());
                var dados = new FretesDeVendasReader().ListaFretes(idCTes);
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        #endregion

        #region Pedidos de venda

        /// <summary>
        /// Lists sales orders for the filter in the JSON body.
        /// </summary>
        public ApiResponseDTO ListaPedidosDeVenda(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var filtro = JsonConvert.DeserializeObject<FiltroDePedidosDeVendaDTO>(new StreamReader(inputStream).ReadToEnd());
                var dados = new PedidosDeVendaReader().ListaPedidosDeVenda(filtro);
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Lists sales grouped by order for the filter in the JSON body.
        /// </summary>
        public ApiResponseDTO ListaVendasPorPedido(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var filtro = JsonConvert.DeserializeObject<FiltroDeVendasPorPedidoDTO>(new StreamReader(inputStream).ReadToEnd());
                var dados = new VendasPorPedidoReader().ListaVendasPorPedido(filtro);
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Returns one sales order by id. With no catch, a failure reaches the caller as an
        /// exception once FinalizeWork has run.
        /// </summary>
        public ApiResponseDTO ConsultaPedidoDeVenda(string sessionId, string idPedido)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var dados = new PedidoDeVendaReader().ConsultaPedido(idPedido.ToInt());
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Looks up an order by company and order number. The number is passed as text, without
        /// ToInt.
        /// </summary>
        public ApiResponseDTO ConsultaPedidoDeVendaDaEmpresaENumero(string sessionId, string idEmpresa, string numeroDoPedido)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var dados = new PedidoDeVendaReader().ConsultaPedido(idEmpresa.ToInt(), numeroDoPedido);
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        #endregion

        #region Faturas a pagar

        /// <summary>
        /// Lists invoices for one year and month given as text. With no catch, a failure leaves as
        /// an exception.
        /// </summary>
        public ApiResponseDTO ListaFaturas(string sessionId, string ano, string mes)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var dados = new FaturasReader().ListaFaturas(ano.ToInt(), mes.ToInt());
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        #endregion

        #region MDFe

        /// <summary>
        /// Lists MDFes for the filter in the JSON body.
        /// </summary>
        public ApiResponseDTO ListaMDFes(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var filtro = JsonConvert.DeserializeObject<FiltroDeMDFesDTO>(new StreamReader(inputStream).ReadToEnd());
                var dados = new MDFesReader().ListaMDFes(filtro);
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Returns one MDFe by the id given as text.
        /// </summary>
        public ApiResponseDTO ConsultaMDFe(string sessionId, string idMDFe)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var dados = new MDFeReader().ConsultaMDFe(idMDFe.ToInt());
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Creates or updates an MDFe. A new manifest under an inscription with automatic MDFe
        /// numbering gets the last number plus one. The response carries the identifier with the
        /// manifest number.
        /// </summary>
        public ApiResponseDTO SalvaMDFe(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                var dados = JsonConvert.DeserializeObject<MDFeDTO>(new StreamReader(inputStream).ReadToEnd());
                var inscricaoEstadual = repositorio.InscricoesEstaduais.Consulta(dados.IdInscricaoEstadual);

                if (inscricaoEstadual == null)
                {
                    throw new Exception("Inscrição estadual não encontrada!");
                }

                // A repositorio already attached to the inscription is kept; this one is attached
                // only when none is set.
                inscricaoEstadual.Repositorio = inscricaoEstadual.Repositorio ?? repositorio;

                if (dados.Id == 0 && inscricaoEstadual.IsNumeracaoAutomaticaMDFe)
                {
                    // For example, a last manifest numbered 41 gives "42". Edits and manual
                    // numbering keep the number sent.
                    dados.NumeroDoManifesto = string.Format("{0}", repositorio.MDFes.ConsultaNumeroDoUltimoManifesto(inscricaoEstadual.Id) + 1);
                }

                var mdfe = dados.Id == 0 ? new MDFeBO() : repositorio.MDFes.ConsultaMDFe(dados.Id);

                if (mdfe == null)
                {
                    throw new Exception("MDFe não encontrado!");
                }

                mdfe.Repositorio = repositorio;
                mdfe.Atualiza(dados);

                repositorio.MDFes.SalvaMDFe(mdfe);
                repositorio.SubmitChanges();

                var identificador = mdfe.Identificador;
                // The manifest number is copied into the identifier so the client receives a
                // number that may have been assigned here.
                identificador.Dados = mdfe.NumeroDoManifesto;
                new TransacaoRealizadaService().Salva(sessionId, "MDFes", dados.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO", mdfe.Id);

                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { IsSucesso = true, Dados = JsonConvert.SerializeObject(identificador) };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Records that an MDFe was sent, storing the receipt number returned by SEFAZ, and audits
        /// the transmission.
        /// </summary>
        public ApiResponseDTO RegistraTransmissaoDeMDFe(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                var aviso = JsonConvert.DeserializeObject<AvisoDeTransmissaoDeMDFeDTO>(new StreamReader(inputStream).ReadToEnd());
                var mdfe = repositorio.MDFes.ConsultaMDFe(aviso.IdMDFe);

                if (mdfe == null)
                {
                    throw new Exception("MDFe não encontrado!");
                }

                mdfe.Repositorio = repositorio;
                mdfe.RegistraTransmissao(aviso.NumeroReciboSefaz);

                repositorio.MDFes.SalvaMDFe(mdfe);
                repositorio.SubmitChanges();
                new TransacaoRealizadaService().Salva(sessionId, "MDFes", "TRANSMISSÃO", aviso.IdMDFe);

                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { IsSucesso = true, Dados = JsonConvert.SerializeObject(mdfe.Identificador) };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Marks an MDFe as rejected. The rejection reason goes only into the audit entry, not into
        /// the MDFe.
        /// </summary>
        public ApiResponseDTO RegistraRejeicaoDeMDFe(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                var aviso = JsonConvert.DeserializeObject<AvisoDeRejeicaoDeMDFeDTO>(new StreamReader(inputStream).ReadToEnd());
                var mdfe = repositorio.MDFes.ConsultaMDFe(aviso.IdMDFe);

                if (mdfe == null)
                {
                    throw new Exception("MDFe não encontrado!");
                }

                mdfe.Repositorio = repositorio;
                mdfe.RegistraRejeicao();

                repositorio.MDFes.SalvaMDFe(mdfe);
                repositorio.SubmitChanges();
                new TransacaoRealizadaService().Salva(sessionId, "MDFes", "REJEIÇÃO", aviso.IdMDFe, aviso.Motivo);

                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { IsSucesso = true, Dados = JsonConvert.SerializeObject(mdfe.Identificador) };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Records a rejected MDFe event. The event name and reason from the notice become the
        /// audit operation and detail, and the MDFe row is left as it is.
        /// </summary>
        public ApiResponseDTO RegistraRejeicaoDeEventoDeMDFe(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var aviso = JsonConvert.DeserializeObject<AvisoDeRejeicaoDeEventoDeMDFeDTO>(new StreamReader(inputStream).ReadToEnd());
                new TransacaoRealizadaService().Salva(sessionId, "MDFes", aviso.Evento, aviso.IdMDFe, aviso.Motivo);

                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { IsSucesso = true };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Stores the authorization of an MDFe, with emission date, access key, protocol number and
        /// XML, then audits it.
        /// </summary>
        public ApiResponseDTO RegistraAutorizacaoDeUsoDeMDFe(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                var aviso = JsonConvert.DeserializeObject<AvisoDeAutorizacaoDeUsoDeMDFeDTO>(new StreamReader(inputStream).ReadToEnd());
                var mdfe = repositorio.MDFes.ConsultaMDFe(aviso.IdMDFe);

                if (mdfe == null)
                {
                    throw new Exception("MDFe não encontrado!");
                }

                mdfe.Repositorio = repositorio;
                mdfe.RegistraAutorizacaoDeUso(aviso.DataDeEmissao, aviso.ChaveDeAcesso, aviso.NumeroProtocoloAutorizacao, aviso.ArquivoXml);

                repositorio.MDFes.SalvaMDFe(mdfe);
                repositorio.SubmitChanges();
                new TransacaoRealizadaService().Salva(sessionId, "MDFes", "AUTORIZAÇÃO DE USO", aviso.IdMDFe);

                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { IsSucesso = true };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Cancels an MDFe and then releases the CTes linked to it, so they can be put on another
        /// manifest.
        /// </summary>
        public ApiResponseDTO RegistraCancelamentoDeMDFe(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                var idMDFe = JsonConvert.DeserializeObject<int>(new StreamReader(inputStream).ReadToEnd());
                var mdfe = repositorio.MDFes.ConsultaMDFe(idMDFe);

                if (mdfe == null)
                {
                    throw new Exception("MDFe não encontrado!");
                }

                mdfe.Repositorio = repositorio;
                mdfe.RegistraCancelamento();

                repositorio.MDFes.SalvaMDFe(mdfe);
                repositorio.SubmitChanges();

                // The unlink runs only when the loaded MDFe has CTes, and its flush happens after
                // the cancellation is saved.
                if (mdfe.CTes != null && mdfe.CTes.Any())
                {
                    repositorio.CTes.DesvinculaCTesDeMDFe(mdfe.Id);
                    repositorio.SubmitChanges();
                }

                new TransacaoRealizadaService().Salva(sessionId, "MDFes", "CANCELAMENTO", idMDFe);

                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { IsSucesso = true };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Marks an MDFe as closed and audits it.
        /// </summary>
        public ApiResponseDTO RegistraEncerramentoDeMDFe(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                var idMDFe = JsonConvert.DeserializeObject<int>(new StreamReader(inputStream).ReadToEnd());
                var mdfe = repositorio.MDFes.ConsultaMDFe(idMDFe);

                if (mdfe == null)
                {
                    throw new Exception("MDFe não encontrado!");
                }

                mdfe.Repositorio = repositorio;
                mdfe.RegistraEncerramento();

                repositorio.MDFes.SalvaMDFe(mdfe);
                repositorio.SubmitChanges();
                new TransacaoRealizadaService().Salva(sessionId, "MDFes", "ENCERRAMENTO", idMDFe);

                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { IsSucesso = true };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Adds a driver to an MDFe. The authorization XML of the event is stored as the audit
        /// detail.
        /// </summary>
        public ApiResponseDTO RegistraAdicaoDeCondutorDeMDFe(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                var dados = JsonConvert.DeserializeObject<AdicaoDeCondutorEmMDFeDTO>(new StreamReader(inputStream).ReadToEnd());
                var mdfe = repositorio.MDFes.ConsultaMDFe(dados.IdMDFe);

                if (mdfe == null)
                {
                    throw new Exception("MDFe não encontrado!");
                }

                mdfe.Repositorio = repositorio;
                mdfe.RegistraAdicaoDeCondutor(dados.IdCondutor);

                repositorio.MDFes.SalvaMDFe(mdfe);
                repositorio.SubmitChanges();
                new TransacaoRealizadaService().Salva(sessionId, "MDFes", "ADIÇÃO DE CONDUTOR", dados.IdMDFe, dados.XmlDaAutorizacao);

                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { IsSucesso = true };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Deletes an MDFe. In production, authorized, closed or cancelled manifests are refused,
        /// and so is a manifest whose deletion would break automatic numbering. Outside production
        /// these checks are skipped.
        /// </summary>
        public ApiResponseDTO ExcluiMDFe(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                var idMDFe = JsonConvert.DeserializeObject<int>(new StreamReader(inputStream).ReadToEnd());
                var mdfe = repositorio.MDFes.ConsultaMDFe(idMDFe);

                if (mdfe == null)
                {
                    throw new Exception("MDFe não encontrado!");
                }

                mdfe.Repositorio = repositorio;

                if (mdfe.IsAmbienteProducao)
                {
                    if (mdfe.IsAutorizado)
                    {
                        throw new Exception("Operação não permitida para MDFe autorizado!");
                    }
                    if (mdfe.IsEncerrado)
                    {
                        throw new Exception("Operação não permitida para MDFe encerrado!");
                    }
                    if (mdfe.IsCancelado)
                    {
                        throw new Exception("Operação não permitida para MDFe cancelado!");
                    }
                }

                // With automatic numbering, only a manifest whose number is not below the
                // inscription's last number may be deleted. For example, with last number 120,
                // manifest 118 is refused and 120 is allowed.
                if (mdfe.IsAmbienteProducao && mdfe.InscricaoEstadual.IsNumeracaoAutomaticaMDFe)
                {
                    int ultimoNumero = repositorio.MDFes.ConsultaNumeroDoUltimoManifesto(mdfe.IdInscricaoEstadual);
                    if (mdfe.NumeroDoManifesto.ToInt() < ultimoNumero)
                    {
                        throw new Exception("Exclusão não permitida para impedir quebra de sequência da numeração!");
                    }
                }

                repositorio.MDFes.ExcluiMDFe(idMDFe);
                repositorio.SubmitChanges();
                new TransacaoRealizadaService().Salva(sessionId, "MDFes", "EXCLUSÃO", idMDFe);

                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { IsSucesso = true };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        #endregion

        #region CTe

        /// <summary>
        /// Lists CTes for the filter in the JSON body.
        /// </summary>
        public ApiResponseDTO ListaCTes(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var filtro = JsonConvert.DeserializeObject<FiltroDeCTesDTO>(new StreamReader(inputStream).ReadToEnd());
                var dados = new CTesReader().ListaCTes(filtro);
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Lists the CTes whose ids are sent as a JSON array.
        /// </summary>
        public ApiResponseDTO ListaCTesIdentificados(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var idCTes = JsonConvert.DeserializeObject<IEnumerable<int>>(new StreamReader(inputStream).ReadToEnd());
                var dados = new CTeReader().ListaCTes(idCTes);
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Lists the CTes matching the filter that are not linked to any MDFe.
        /// </summary>
        public ApiResponseDTO ListaCTesSemMDFe(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var filtro = JsonConvert.DeserializeObject<FiltroDeCTesDTO>(new StreamReader(inputStream).ReadToEnd());
                var dados = new CTesReader().ListaCTesSemMDFe(filtro);
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Returns one CTe by the id given as text.
        /// </summary>
        public ApiResponseDTO ConsultaCTe(string sessionId, string idCTe)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var dados = new CTeReader().ConsultaCTe(idCTe.ToInt());
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Returns the highest CTe number stored for an inscription. SalvaCTe adds one to this same
        /// value for automatic numbering.
        /// </summary>
        public ApiResponseDTO ConsultaNumeroDoUltimoCTe(string sessionId, string idInscricaoEstadual)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var numero = new Repositorio().CTes.ConsultaNumeroDoUltimoCTe(idInscricaoEstadual.ToInt());
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(numero), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Creates or updates a CTe. It numbers new CTes when numbering is automatic, upserts the
        /// sender and the recipient as clients/suppliers, saves the CTe and posts its accounting
        /// entry. It audits the CTe, its receivables and the entry, commits, and clears the cached
        /// client/supplier list.
        /// </summary>
        public ApiResponseDTO SalvaCTe(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                var dados = JsonConvert.DeserializeObject<CTeDTO>(new StreamReader(inputStream).ReadToEnd());
                var inscricaoEstadual = repositorio.InscricoesEstaduais.Consulta(dados.IdInscricaoEstadual);

                if (inscricaoEstadual == null)
                {
                    throw new Exception("Inscrição estadual não encontrada!");
                }

                inscricaoEstadual.Repositorio = inscricaoEstadual.Repositorio ?? repositorio;

                if (dados.Id == 0 && inscricaoEstadual.IsNumeracaoAutomaticaCTe)
                {
                    // For example, a last CTe numbered 900 gives "901"; the number is written into
                    // the DTO before the CTe is built from it.
                    dados.Identificacao.NumeroDoCTe = string.Format("{0}", repositorio.CTes.ConsultaNumeroDoUltimoCTe(inscricaoEstadual.Id) + 1);
                }

                // The sender is matched by CNPJ, CPF and state inscription. When no match is found
                // a new record is created, and in both cases it is updated from the CTe data.
                var remetente = repositorio.ClientesFornecedores.ConsultaPeloCnpjCpfInscricaoEstadual(dados.Remetente.Cnpj, dados.Remetente.Cpf, dados.Remetente.InscricaoEstadual);

                if (remetente == null)
                {
                    remetente = new ClienteFornecedorBO();
                }

                remetente.Repositorio = remetente.Repositorio ?? repositorio;
                remetente.Atualiza(dados.Remetente);

                repositorio.ClientesFornecedores.Salva(remetente);
                repositorio.SubmitChanges();
                // The stored Id is written back into the DTO so that cte.Atualiza links the CTe to
                // this record.
                dados.Remetente.Id = remetente.Id;

                // The recipient follows the same upsert as the sender.
                var destinatario = repositorio.ClientesFornecedores.ConsultaPeloCnpjCpfInscricaoEstadual(dados.Destinatario.Cnpj, dados.Destinatario.Cpf, dados.Destinatario.InscricaoEstadual);

                if (destinatario == null)
                {
                    destinatario = new ClienteFornecedorBO();
                }

                destinatario.Repositorio = destinatario.Repositorio ?? repositorio;
                destinatario.Atualiza(dados.Destinatario);

                repositorio.ClientesFornecedores.Salva(destinatario);
                repositorio.SubmitChanges();
                dados.Destinatario.Id = destinatario.Id;

                // An Id of 0 or below builds a new CTe with its cargo, documents and billing
                // parts, including empty duplicatas and fatura. Otherwise the stored CTe is
                // loaded.
                var cte = dados.Id <= 0 ? new CTeBO()
                {
                    Carga = new CTeBO.CargaBO(),
                    Documentos = new CTeBO.DocumentosBO(),
                    Cobranca = new CTeBO.CobrancaBO() { Duplicatas = new List<CTeBO.DuplicataBO>(), Fatura = new CTeBO.FaturaBO() }
                } : repositorio.CTes.ConsultaCTe(dados.Id);

                if (cte == null)
                {
                    throw new Exception("CTe não encontrado!");
                }

                cte.Repositorio = repositorio;
                cte.Atualiza(dados);

                repositorio.CTes.SalvaCTe(cte);
                repositorio.SubmitChanges();

                var identificador = cte.Identificador;
                // The CTe number is placed in the identifier so the client receives a number that
                // may have been assigned here.
                identificador.Dados = cte.Identificacao.NumeroDoCTe;

                // The accounting entry is built and saved on every save, including edits.
                var lancamento = cte.Contabiliza();
                repositorio.LancamentosContabeis.Salva(lancamento);
                repositorio.SubmitChanges();

                new TransacaoRealizadaService().Salva(sessionId, "CTes", dados.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO", cte.Id);

                // For each sent duplicata that has a saved counterpart with the same parcel
                // number, a receivable audit entry is recorded. The accounting audit entry sits
                // inside this loop, so it is written once per sent duplicata and not at all when
                // there are none.
                foreach (var duplicataDTO in dados.Cobranca.Duplicatas)
                {
                    var duplicata = cte.Cobranca.Duplicatas.FirstOrDefault(d => d.NumeroDaParcela == duplicataDTO.NumeroDaParcela);

                    if (duplicata != null)
                    {
                        new TransacaoRealizadaService().Salva(sessionId, "CONTAS A RECEBER", duplicataDTO.IdContaAReceber == 0 ? "INCLUSÃO" : "ALTERAÇÃO", duplicata.IdContaAReceber);
                    }

                    new TransacaoRealizadaService().Salva(sessionId, "LANÇAMENTOS CONTÁBEIS", dados.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO", lancamento.Id);
                }

                WorkingUnit.CommitTransaction();
                // The cached client/supplier list is cleared after the commit, and in the catch
                // after the rollback, so the next read reloads the records this call may have
                // upserted.
                CacheProvider.RecuperaCache(WorkingUnit.DatabaseName).ClientesFornecedores = null;
                return new ApiResponseDTO() { IsSucesso = true, Dados = JsonConvert.SerializeObject(identificador) };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                CacheProvider.RecuperaCache(WorkingUnit.DatabaseName).ClientesFornecedores = null;
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Records that a CTe was sent, storing its access key, and audits the transmission.
        /// </summary>
        public ApiResponseDTO RegistraTransmissaoDeCTe(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                var aviso = JsonConvert.DeserializeObject<AvisoDeTransmissaoDeCTeDTO>(new StreamReader(inputStream).ReadToEnd());
                var cte = repositorio.CTes.ConsultaCTe(aviso.IdCTe);

                if (cte == null)
                {
                    throw new Exception("CTe não encontrado!");
                }

                cte.Repositorio = repositorio;
                cte.RegistraTransmissao(aviso.ChaveDeAcesso);

                repositorio.CTes.SalvaCTe(cte);
                repositorio.SubmitChanges();
                new TransacaoRealizadaService().Salva(sessionId, "CTes", "TRANSMISSÃO", aviso.IdCTe);

                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { IsSucesso = true, Dados = JsonConvert.SerializeObject(cte.Identificador) };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Marks a CTe as rejected, storing its access key and XML. The reason goes into the audit
        /// entry.
        /// </summary>
        public ApiResponseDTO RegistraRejeicaoDeCTe(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                var aviso = JsonConvert.DeserializeObject<AvisoDeRejeicaoDeCTeDTO>(new StreamReader(inputStream).ReadToEnd());
                var cte = repositorio.CTes.ConsultaCTe(aviso.IdCTe);

                if (cte == null)
                {
                    throw new Exception("CTe não encontrado!");
                }

                cte.Repositorio = repositorio;
                cte.RegistraRejeicao(aviso.ChaveDeAcesso, aviso.ArquivoXml);

                repositorio.CTes.SalvaCTe(cte);
                repositorio.SubmitChanges();
                new TransacaoRealizadaService().Salva(sessionId, "CTes", "REJEIÇÃO", aviso.IdCTe, aviso.Motivo);

                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { IsSucesso = true, Dados = JsonConvert.SerializeObject(cte.Identificador) };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        public ApiResponseDTO RegistraRejeicaoDeEventoDeCTe(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                // Only an audit entry is written and the CTe is not changed.
                var aviso = JsonConvert.DeserializeObject<AvisoDeRejeicaoDeEventoDeCTeDTO>(new StreamReader(inputStream).ReadToEnd());
                new TransacaoRealizadaService().Salva(sessionId, "CTes", aviso.Evento, aviso.IdCTe, aviso.Motivo);

                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { IsSucesso = true };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Stores the authorization of a CTe, with protocol number, access key and XML, then audits
        /// it.
        /// </summary>
        public ApiResponseDTO RegistraAutorizacaoDeUsoDeCTe(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                var aviso = JsonConvert.DeserializeObject<AvisoDeAutorizacaoDeUsoDeCTeDTO>(new StreamReader(inputStream).ReadToEnd());
                var cte = repositorio.CTes.ConsultaCTe(aviso.IdCTe);

                if (cte == null)
                {
                    throw new Exception("CTe não encontrado!");
                }

                cte.Repositorio = repositorio;
                cte.RegistraAutorizacaoDeUso(aviso.NumeroProtocoloAutorizacao, aviso.ChaveDeAcesso, aviso.ArquivoXml);

                repositorio.CTes.SalvaCTe(cte);
                repositorio.SubmitChanges();
                new TransacaoRealizadaService().Salva(sessionId, "CTes", "AUTORIZAÇÃO DE USO", aviso.IdCTe);

                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { IsSucesso = true };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Cancels a CTe and audits it. Unlike the MDFe cancellation, nothing else is unlinked
        /// here.
        /// </summary>
        public ApiResponseDTO RegistraCancelamentoDeCTe(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                var idCTe = JsonConvert.DeserializeObject<int>(new StreamReader(inputStream).ReadToEnd());
                var cte = repositorio.CTes.ConsultaCTe(idCTe);

                if (cte == null)
                {
                    throw new Exception("CTe não encontrado!");
                }

                cte.Repositorio = repositorio;
                cte.RegistraCancelamento();

                repositorio.CTes.SalvaCTe(cte);
                repositorio.SubmitChanges();
                new TransacaoRealizadaService().Salva(sessionId, "CTes", "CANCELAMENTO", idCTe);

                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { IsSucesso = true };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Marks a CTe as closed and audits it.
        /// </summary>
        public ApiResponseDTO RegistraEncerramentoDeCTe(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                var idCTe = JsonConvert.DeserializeObject<int>(new StreamReader(inputStream).ReadToEnd());
                var cte = repositorio.CTes.ConsultaCTe(idCTe);

                if (cte == null)
                {
                    throw new Exception("CTe não encontrado!");
                }

                cte.Repositorio = repositorio;
                cte.RegistraEncerramento();

                repositorio.CTes.SalvaCTe(cte);
                repositorio.SubmitChanges();
                new TransacaoRealizadaService().Salva(sessionId, "CTes", "ENCERRAMENTO", idCTe);

                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { IsSucesso = true };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Only writes an audit entry with the e-mail address the CTe was sent to; the CTe itself
        /// is not loaded.
        /// </summary>
        public ApiResponseDTO RegistraEnvioDeCTePorEmail(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var aviso = JsonConvert.DeserializeObject<AvisoDeEnvioDeCTePorEmailDTO>(new StreamReader(inputStream).ReadToEnd());
                new TransacaoRealizadaService().Salva(sessionId, "CTes", "ENVIO POR E-MAIL", aviso.IdCTe, aviso.Email);

                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { IsSucesso = true };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Deletes a CTe under the same rules as ExcluiMDFe: in production, authorized, closed or
        /// cancelled CTes are refused, and so is a deletion that would break automatic numbering.
        /// </summary>
        public ApiResponseDTO ExcluiCTe(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                var idCTe = JsonConvert.DeserializeObject<int>(new StreamReader(inputStream).ReadToEnd());
                var cte = repositorio.CTes.ConsultaCTe(idCTe);

                if (cte == null)
                {
                    throw new Exception("CTe não encontrado!");
                }

                cte.Repositorio = repositorio;

                if (cte.IsAmbienteProducao)
                {
                    if (cte.IsAutorizado)
                    {
                        throw new Exception("Operação não permitida para CTe autorizado!");
                    }
                    if (cte.IsEncerrado)
                    {
                        throw new Exception("Operação não permitida para CTe encerrado!");
                    }
                    if (cte.IsCancelado)
                    {
                        throw new Exception("Operação não permitida para CTe cancelado!");
                    }
                }

                // For example, with last number 900, CTe 899 is refused and CTe 900 is allowed.
                if (cte.IsAmbienteProducao && cte.InscricaoEstadual.IsNumeracaoAutomaticaCTe)
                {
                    int ultimoNumero = repositorio.CTes.ConsultaNumeroDoUltimoCTe(cte.IdInscricaoEstadual);
                    if (cte.Identificacao.NumeroDoCTe.ToInt() < ultimoNumero)
                    {
                        throw new Exception("Exclusão não permitida para impedir quebra de sequência da numeração!");
                    }
                }

                repositorio.CTes.ExcluiCTe(idCTe);
                repositorio.SubmitChanges();
                new TransacaoRealizadaService().Salva(sessionId, "CTes", "EXCLUSÃO", idCTe);

                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO() { IsSucesso = true };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Lists the tax situations.
        /// </summary>
        public ApiResponseDTO ListaSituacoesTributarias(string sessionId)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var dados = new SituacaoTributariaReader().ListaSituacoesTributarias();
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }

        /// <summary>
        /// Lists the tax classes.
        /// </summary>
        public ApiResponseDTO ListaClassesTributarias(string sessionId)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var dados = new ClasseTributariaReader().ListaClassesTributarias();
                return new ApiResponseDTO() { Dados = JsonConvert.SerializeObject(dados), IsSucesso = true };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO() { IsSucesso = false, Mensagem = ex.Message };
            }
            finally { WorkingUnit.FinalizeWork(); }
        }


        #endregion
    }
}
