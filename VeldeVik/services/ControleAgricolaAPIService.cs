/*
 * Exposes agricultural control operations as API calls: work orders, labour and operation entries
 * on those orders, input application cards, and several reports. Each call takes a session id and
 * returns an ApiResponseDTO whose Dados holds JSON. Each method validates the session, calls
 * WorkingUnit.Init and calls WorkingUnit.FinalizeWork in a finally block. Read methods pass
 * converted arguments or a deserialized filter to a reader and serialize its result. Write methods
 * open a transaction, load or create a business object, attach a Repositorio, call SubmitChanges
 * after each stage, log an audit entry through TransacaoRealizadaService and commit; a failure
 * rolls back and returns the exception message with IsSucesso false.
 */
using BusinessObjects.service;
using DataAccess.Context;
using DataAccess.Reader;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.ControleAgricola;
using Domain.Estoques;
using Domain.Evento;
using Domain.IRPF;
using Infra.TypeExtension;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.IO;
using System.Linq;
using System.Text;

namespace VeldeVik.services
{
    /// <summary>
    /// Holds no fields, so no state is shared between calls. Each call builds its own Repositorio,
    /// readers and FichaDeEstoqueLockControl, and sets up WorkingUnit from the session id it
    /// receives.
    /// </summary>
    public class ControleAgricolaAPIService : IControleAgricolaAPIService
    {
        /// <summary>
        /// Returns the detailed operations report for one agricultural year and harvest.
        /// idAnoAgricola is converted with ToInt and safra is passed unchanged. Any failure,
        /// including session validation, is returned as IsSucesso false with the exception message.
        /// </summary>
        public ApiResponseDTO GeraRelatorioDetalhadoDeOperacoesAgricolas(string sessionId, string idAnoAgricola, string safra)
        {
            try
            {
                // Validation is inside the try here, so an invalid session becomes an error
                // response rather than an exception thrown to the caller.
                SessionController.ValidateSession(sessionId);
                // Init runs before the reader is created. FinalizeWork in the finally block then
                // ends the work on both the success path and the error path.
                WorkingUnit.Init(sessionId);
                var relatorio = new RelatorioDetalhadoDeOperacoesAgricolasReader().Lista(idAnoAgricola.ToInt(), safra);
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(relatorio) };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Follows the same validate, read and serialize pattern as the report above, applied to
        /// input applications.
        /// </summary>
        public ApiResponseDTO ListaAplicacoesDeInsumos(string sessionId, string idAnoAgricola, string safra)
        {
            try
            {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                var aplicacoes = new AplicacoesDeInsumosReader().ListaAplicacoes(idAnoAgricola.ToInt(), safra);
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(aplicacoes) };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// There is no catch here. Exceptions from validation, ToInt or the reader propagate to the
        /// caller after FinalizeWork has run, instead of becoming an IsSucesso false response.
        /// </summary>
        public ApiResponseDTO ConsultaOrdemDeServico(string sessionId, string idOrdem)
        {
            try
            {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                var ordemDeServicoDto = new OrdemDeServicoReader().ConsultaOrdem(idOrdem.ToInt());
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(ordemDeServicoDto) };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Filters work orders by year, harvest, farm, crop and operation. Every id string goes
        /// through ToInt before reaching the proxy reader, and errors propagate because there is no
        /// catch.
        /// </summary>
        public ApiResponseDTO ListaOrdensDeServicos(string sessionId, string idAnoAgricola, string safra, string idFazenda, string idCultura, string idOperacao)
        {
            try
            {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                var ordensDto = new OrdemDeServicoProxyReader().ListaOrdens(idAnoAgricola.ToInt(), safra, idFazenda.ToInt(), idCultura.ToInt(), idOperacao.ToInt());
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(ordensDto) };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Returns OrdemDeServicoProxyReader.ListaOrdensSemRequisicao without any filter. Errors
        /// propagate to the caller.
        /// </summary>
        public ApiResponseDTO ListaOrdensDeServicosSemRequisicao(string sessionId)
        {
            try
            {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                var ordensDto = new OrdemDeServicoProxyReader().ListaOrdensSemRequisicao();
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(ordensDto) };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// The body is a JSON array of order ids, for example [12, 15]. ValidateSession runs before
        /// the try, so a failed validation throws to the caller rather than returning an error
        /// response, and Init has not run yet at that point.
        /// </summary>
        public ApiResponseDTO ListaOrdensDeServicosDeDefensivos(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);
                // The whole stream is read and deserialized at once. Malformed JSON throws, and
                // the exception message is returned as the error.
                var idsDasOrdens = JsonConvert.DeserializeObject<IEnumerable<int>>(new StreamReader(inputStream).ReadToEnd());
                var defensivosDTO = new OrdensDeServicosDeDefensivosReader().ListaOrdens(idsDasOrdens);
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(defensivosDTO) };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Mirrors ListaOrdensDeServicosDeDefensivos: it takes a JSON array of order ids and uses
        /// the fertigation reader.
        /// </summary>
        public ApiResponseDTO ListaOrdensDeServicosDeFertirrigacao(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);
                var idsDasOrdens = JsonConvert.DeserializeObject<IEnumerable<int>>(new StreamReader(inputStream).ReadToEnd());
                var fertirrigacaoDTO = new OrdensDeServicosDeFertirrigacaoReader().ListaOrdens(idsDasOrdens);
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(fertirrigacaoDTO) };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Creates a work order or updates an existing one. It refuses removal of inputs that
        /// already have stock movements, optionally checks stock availability, saves the order and
        /// logs the change, all inside one transaction.
        /// </summary>
        public ApiResponseDTO SalvaOrdemDeServico(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);
                // The transaction opens before anything is loaded, so the checks, the save and the
                // audit entry commit or roll back together.
                WorkingUnit.StartTransaction();
                var db = new Repositorio();
                var dadosDaOrdemDTO = JsonConvert.DeserializeObject<OrdemDeServicoDTO>(
                    new StreamReader(inputStream).ReadToEnd());
                // A DTO Id of 0 means a new order. Any other Id loads the stored order, and a
                // missing order stops the save with an exception.
                var ordem = dadosDaOrdemDTO.Id == 0 ? new OrdemDeServicoBO() : db.OrdensDeServicos.ConsultaOrdem(dadosDaOrdemDTO.Id);
                if (ordem == null) throw new Exception("Ordem de serviço não encontrada!");
                // The Repositorio is attached before any business method is called on the order.
                ordem.Repositorio = db;
                // The removal check runs before Atualiza, so Balanco still reflects the stored
                // order. For example, dropping item 7 when Balanco.Movimentos holds a movement
                // with IdItem 7 refuses the whole save.
                var idsItensDeEstoqueExcluidos = ordem.IdentificaInsumosExcluidos(dadosDaOrdemDTO);
                if (idsItensDeEstoqueExcluidos.Any() &&
                    ordem.Balanco.Movimentos.Any(m => idsItensDeEstoqueExcluidos.Contains(m.IdItem))) 
                    throw new Exception("A exclusão de insumos já movimentados não é permitida!");
                // The id of the session's user is passed into the update.
                ordem.Atualiza(dadosDaOrdemDTO, SessionController.GetSession(sessionId).Usuario.Id);
                // The availability check runs only when the system parameter
                // VALIDAR_DISPONIBILIDADE_INSUMOS_OS reads as true.
                if (db.ParametrosDeSistema.ValorDeParametroAsBool("VALIDAR_DISPONIBILIDADE_INSUMOS_OS"))
                {
                    var idsDosLocais = db.LocaisDeArmazenagem.ListaIdsDosLocaisPermitidos();
                    var idsDosItens = ordem.IdsItensDeEstoque;
                    // Current balances are limited to the permitted locations and the order's
                    // items, then summed per item across locations. For example, item 5 holding 30
                    // in one location and 20 in another gives saldo 50.
                    var saldosDeEstoque = 
                        db.SaldosDeEstoque.ListaSaldosAtuais(idsDosLocais, idsDosItens).Values
                            .GroupBy(s => s.IdItem)
                            .Select(grupo => new {IdItem = grupo.Key, saldo = grupo.Sum(s => s.Quantidade)})
                            .ToDictionary(s => s.IdItem);
                    var stringBuilder = new StringBuilder();
                    foreach (var itemDoBalanco in ordem.Balanco.Itens)
                    {
                        // Balance lines with nothing left to withdraw, zero or negative, are not
                        // checked.
                        if (itemDoBalanco.SaldoARetirar <= 0M) continue;
                        // An item with no balance row in any permitted location leaves saldo null,
                        // and it is treated as short.
                        saldosDeEstoque.TryGetValue(itemDoBalanco.IdItemDeEstoque, out var saldo);
                        // Only a strictly greater withdrawal fails. With saldo 50, a SaldoARetirar
                        // of 60 adds a message and a SaldoARetirar of 50 passes.
                        if (saldo == null || itemDoBalanco.SaldoARetirar > saldo.saldo)
                        {
                            var itemDeEstoque = db.ItensDeEstoque.Consulta(itemDoBalanco.IdItemDeEstoque);
                            // One line is added per short item, so the single exception below
                            // lists every shortage, not just the first one.
                            stringBuilder.AppendLine("Estoque insuficiente de " + itemDeEstoque.Nome + "!");
                        }
                    }
                    // Throwing here sends control to the catch, which rolls back the transaction.
                    if (stringBuilder.Length > 0) throw new Exception(stringBuilder.ToString());
                }
                // SubmitChanges runs before the audit entry, which records ordem.Id.
                db.OrdensDeServicos.SalvaOrdem(ordem);
                db.SubmitChanges();
                // The label depends on the incoming DTO Id: 0 gives INCLUSÃO and anything else
                // gives ALTERAÇÃO. AprovaOrdemDeServico later searches for these labels to refuse
                // approval by the same user.
                string operacao = dadosDaOrdemDTO.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO";
                new TransacaoRealizadaService().Salva(sessionId, "ORDENS DE SERVIÇO", operacao, ordem.Id);
                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(ordem.Identificador) };
            }
            catch (Exception exception)
            {
                // Rolling back discards the order changes and the audit entry. Only the message
                // reaches the caller.
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO {IsSucesso = false, Mensagem = exception.Message};
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Returns the work order tree from its reader. There is no catch, so errors propagate.
        /// </summary>
        public ApiResponseDTO ConsultaArvoreDeOrdensDeServicos(string sessionId)
        {
            try
            {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                var arvore = new ArvoreDeOrdensDeServicosReader().ConsultaArvore();
                return new ApiResponseDTO {IsSucesso = true, Dados = JsonConvert.SerializeObject(arvore)};
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Looks up one labour entry by id converted with ToInt. Errors propagate to the caller.
        /// </summary>
        public ApiResponseDTO ConsultaApontamentoDeMaoDeObra(string sessionId, string idApontamento)
        {
            try
            {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                var apontamento = new ApontamentoDeMaoDeObraReader().ConsultaApontamento(idApontamento.ToInt());
                return new ApiResponseDTO {IsSucesso = true, Dados = JsonConvert.SerializeObject(apontamento)};
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Uses the same load-or-create pattern as SalvaOrdemDeServico, but touches no stock or
        /// accounting. The audit entry uses the operation APONTAMENTO DE MÃO DE OBRA for both new
        /// and edited entries.
        /// </summary>
        public ApiResponseDTO SalvaApontamentoDeMaoDeObra(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var db = new Repositorio();
                var dadosDoApontamento = JsonConvert.DeserializeObject<ApontamentoDeMaoDeObraDTO>(
                    new StreamReader(inputStream).ReadToEnd());
                var apontamento = dadosDoApontamento.Id == 0
                    ? new ApontamentoDeMaoDeObraBO()
                    : db.ApontamentosDeMaoDeObra.ConsultaApontamento(dadosDoApontamento.Id);
                if (apontamento == null) throw new Exception("Apontamento não encontrado!");
                apontamento.Repositorio = db;
                apontamento.Atualiza(dadosDoApontamento);
                db.ApontamentosDeMaoDeObra.SalvaApontamento(apontamento);
                db.SubmitChanges();
                new TransacaoRealizadaService().Salva(sessionId, "ORDENS DE SERVIÇO", "APONTAMENTO DE MÃO DE OBRA", apontamento.Id);
                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(apontamento.Identificador) };
            }
            catch (Exception exception)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exception.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Deletes labour entries from a JSON array of ids in one transaction. This method passes
        /// the ids straight to ExcluiApontamentos without loading them first.
        /// </summary>
        public ApiResponseDTO ExcluiApontamentosDeMaoDeObra(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var db = new Repositorio();
                var idsDosApontamentos = JsonConvert.DeserializeObject<IEnumerable<int>>(
                    new StreamReader(inputStream).ReadToEnd());
                db.ApontamentosDeMaoDeObra.ExcluiApontamentos(idsDosApontamentos);
                db.SubmitChanges();
                // This audit overload receives the whole id list and the text Exclusão, rather
                // than a single record id.
                new TransacaoRealizadaService().Salva(sessionId, "ORDENS DE SERVIÇO", "APONTAMENTO DE MÃO DE OBRA", idsDosApontamentos, "Exclusão");
                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception exception)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exception.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Looks up one operation entry by id converted with ToInt. Errors propagate to the caller.
        /// </summary>
        public ApiResponseDTO ConsultaApontamentoDeOperacao(string sessionId, string idApontamento)
        {
            try
            {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                var apontamento = new ApontamentoDeOrdemDeServicoReader().Consulta(idApontamento.ToInt());
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(apontamento) };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Saves a fuel or operation entry on a work order. When an existing entry changes its fuel
        /// or its fuelling location, or has no fuel quantity any more, the earlier stock movement and accounting entry are removed
        /// before the new ones are posted, so the old item and location are not left charged.
        /// </summary>
        public ApiResponseDTO SalvaApontamentoDeOperacao(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            // The lock control and the locked card key are declared outside the try so that the
            // finally block can reach them.
            var fichaDeEstoqueLockControl = new FichaDeEstoqueLockControl();
            // Holds the pair (fuelling location id, fuel item id) only while that stock card is
            // locked. A null value means there is nothing to release.
            Tuple<int, int> fichaBloqueada = null;
            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var db = new Repositorio();
                var dadosDoApontamento = JsonConvert.DeserializeObject<ApontamentoDeOrdemDeServicoDTO>(
                    new StreamReader(inputStream).ReadToEnd());
                var apontamento = dadosDoApontamento.Id == 0
                    ? new OrdemDeServicoBO.ApontamentoBO()
                    : db.OrdensDeServicos.ConsultaApontamento(dadosDoApontamento.Id);
                if (apontamento == null) throw new Exception("Apontamento não encontrado!");
                apontamento.Repositorio = db;
                // An Id above 0 means the entry was loaded from storage rather than newly created.
                var apontamentoAlteracao = apontamento.Id > 0;
                // Both flags compare the stored values with the DTO before Atualiza overwrites
                // them. For example, stored fuel 3 and incoming 4 gives true, while a stored null
                // gives false whatever arrives, because HasValue is checked first.
                var combustivelAlterado = apontamento.IdCombustivel.HasValue &&
                                          apontamento.IdCombustivel != dadosDoApontamento.IdCombustivel;
                var localDeAbastecimentoAlterado = apontamento.IdLocalDeAbastecimento.HasValue &&
                                                   apontamento.IdLocalDeAbastecimento !=
                                                   dadosDoApontamento.IdLocalDeAbastecimento;
                // When an edited entry keeps its fuel and location and still has a positive
                // quantity, this block is skipped and the earlier postings are not removed here.
                if (apontamentoAlteracao && (combustivelAlterado || localDeAbastecimentoAlterado || dadosDoApontamento.QuantidadeDeCombustivel <= 0))
                {
                    // The earlier accounting entry is looked up by origin name and entry id. Its
                    // reference date must pass the validator before anything is removed, so
                    // entries in a period the validator rejects stay untouched. An entry saved with no
                    // fuel quantity has none.
                    var lancamentoAnterior = db.LancamentosContabeis.Consulta("Apontamento de OS", apontamento.Id);
                    var lancamentoValidator = new LancamentoContabilValidator(db);
                    if (lancamentoAnterior != null) lancamentoValidator.Valida(lancamentoAnterior.DataReferencia.Value);
                    // Movements and the accounting entry are both removed by the origin name
                    // Apontamento de OS and the entry id. They are submitted before Atualiza runs.
                    db.MovimentosDeEstoque.ExcluiMovimentos("Apontamento de OS", apontamento.Id);
                    db.LancamentosContabeis.Exclui("Apontamento de OS", apontamento.Id);
                    db.SubmitChanges();
                }
                // Valida runs after the DTO is applied. If it throws, the catch rolls back,
                // including any removals made above.
                apontamento.Atualiza(dadosDoApontamento);
                apontamento.Valida();
                db.OrdensDeServicos.SalvaApontamento(apontamento);
                db.SubmitChanges();
                // Fuel is posted only for a positive quantity. The .Value reads below then need
                // location, fuel and end time; a missing one throws InvalidOperationException,
                // which the catch handles.
                if (apontamento.QuantidadeDeCombustivel > 0)
                {
                    // A false result means the card is already locked, and the call fails at once
                    // with a retry message instead of waiting. The third argument is null here and
                    // in both unlock calls.
                    if (!fichaDeEstoqueLockControl.BloqueiaFicha(apontamento.IdLocalDeAbastecimento.Value, apontamento.IdCombustivel.Value, null))
                        throw new Exception("Ficha de estoque do combustível em uso. Aguarde alguns segundos e tente novamente!");
                    // The pair is recorded immediately after the lock succeeds, so any later
                    // exception leaves it for the finally block to release.
                    fichaBloqueada = Tuple.Create(apontamento.IdLocalDeAbastecimento.Value, apontamento.IdCombustivel.Value);
                    // Loads the card for the fuelling location and fuel on the date part of the
                    // entry's end time.
                    var fichaDeEstoque = db.FichasDeEstoque.ConsultaFicha(
                        apontamento.IdLocalDeAbastecimento.Value, apontamento.IdCombustivel.Value, null,
                        apontamento.DataEHoraTermino.Value.Date);
                    fichaDeEstoque.Repositorio = db;
                    // The returned events are kept and saved only after the accounting entry.
                    var eventos = apontamento.BaixaEstoqueDeCombustivel(fichaDeEstoque);
                    db.FichasDeEstoque.SalvaFicha(fichaDeEstoque);
                    db.SubmitChanges();
                    // The card is released as soon as its changes are submitted, before the
                    // accounting work. Clearing fichaBloqueada stops the finally block from
                    // releasing it a second time.
                    fichaDeEstoqueLockControl.DesbloqueiaFicha(fichaDeEstoque.IdLocalDeArmazenagem,
                        fichaDeEstoque.IdItemDeEstoque, null);
                    fichaBloqueada = null;
                    // The entry's own date is validated after the stock posting. If the date is
                    // rejected, the rollback also undoes the card changes.
                    new LancamentoContabilValidator(db).Valida(apontamento.DataEHoraTermino.Value.Date);
                    // Uses the ValorMovimento of the card item that originated from this entry, or
                    // 0 when the card has no such item.
                    var valorMovimento = fichaDeEstoque.RecuperaItem("Apontamento de OS", apontamento.Id)?.ValorMovimento ?? 0M; 
                    var lancamentoContabil = apontamento.ContabilizaConsumoDeCombustivel(valorMovimento);
                    db.LancamentosContabeis.Salva(lancamentoContabil);
                    db.SubmitChanges();
                    // Events are saved and submitted only when the list holds any.
                    if (eventos.Any())
                    {
                        db.Eventos.SalvaEventos(eventos);
                        db.SubmitChanges();
                    }
                }
                // This audit entry goes under its own module name, separate from the work order
                // entries. INCLUSÃO or ALTERAÇÃO again depends on the DTO Id.
                new TransacaoRealizadaService().Salva(sessionId, "APONTAMENTOS EM ORDENS DE SERVIÇOS", dadosDoApontamento.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO", apontamento.Id);
                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(apontamento.Identificador) };
            }
            catch (Exception exception)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exception.Message };
            }
            finally
            {
                // A card this request locked and did not release is released on failure too.
                if (fichaBloqueada != null)
                    fichaDeEstoqueLockControl.DesbloqueiaFicha(fichaBloqueada.Item1, fichaBloqueada.Item2, null);
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Deletes operation entries from a JSON array of ids, together with their stock movements
        /// and accounting entries, in one transaction.
        /// </summary>
        public ApiResponseDTO ExcluiApontamentosDeOperacoes(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var db = new Repositorio();
                var idsDosApontamentos = JsonConvert.DeserializeObject<IEnumerable<int>>(
                    new StreamReader(inputStream).ReadToEnd());
                var apontamentos = db.OrdensDeServicos.ListaApontamentos(idsDosApontamentos);
                // If none of the ids matches, the call fails before any deletion. Ids that are
                // partly unmatched still go to the deletes below.
                if (!apontamentos.Any()) throw new Exception("Apontamentos não encontrados!");
                db.Associa(apontamentos);
                // Only the order of the first loaded entry is kept, and the audit entry below
                // records that single order id even when the entries belong to several orders.
                var idDaOrdem = apontamentos.First().IdOrdemDeServico;
                // Every accounting entry linked to these ids must pass the date validator before
                // anything is removed, so one rejected date aborts the whole batch.
                foreach (var lancamentoContabil in db.LancamentosContabeis.Lista("Apontamento de OS", idsDosApontamentos))
                {
                    var lancamentoValidator = new LancamentoContabilValidator(db);
                    lancamentoValidator.Valida(lancamentoContabil.DataReferencia.Value);
                }
                // Movements, then accounting entries, then the entries themselves are removed, and
                // all three are sent in the single SubmitChanges that follows.
                db.MovimentosDeEstoque.ExcluiMovimentos("Apontamento de OS", idsDosApontamentos);
                db.LancamentosContabeis.Exclui("Apontamento de OS", idsDosApontamentos);
                db.OrdensDeServicos.ExcluiApontamentos(idsDosApontamentos);
                db.SubmitChanges();
                new TransacaoRealizadaService().Salva(sessionId, "APONTAMENTOS EM ORDENS DE SERVIÇOS", "EXCLUSÃO", idDaOrdem);
                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception exception)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exception.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Closes a work order from an EncerramentoDeOrdemDeServicoDTO. When configured, it also
        /// posts an internal service accounting entry.
        /// </summary>
        public ApiResponseDTO EncerraOrdemDeServico(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var db = new Repositorio();
                var encerramentoDeOrdemDeServicoDTO = JsonConvert.DeserializeObject<EncerramentoDeOrdemDeServicoDTO>(
                    new StreamReader(inputStream).ReadToEnd());
                var ordem = db.OrdensDeServicos.ConsultaOrdem(encerramentoDeOrdemDeServicoDTO.IdOrdemDeServico); 
                if (ordem == null) throw new Exception("Ordem de serviço não encontrada!");
                ordem.Repositorio = db;
                ordem.Encerra(encerramentoDeOrdemDeServicoDTO);
                // The measurement price is assigned after Encerra, so it is the ValorPorHa that
                // gets saved.
                if (encerramentoDeOrdemDeServicoDTO.Medicao != null) 
                    ordem.ValorPorHa = encerramentoDeOrdemDeServicoDTO.Medicao.PrecoUnitario;
                db.OrdensDeServicos.SalvaOrdem(ordem);
                db.SubmitChanges();
                // The internal service entry is posted only when the order has an IdOrdemDeCompra
                // and the parameter HABILITAR_CONTRATOS_DE_SERVICOS_INTERNOS reads as true.
                if (ordem.IdOrdemDeCompra.HasValue && 
                    db.ParametrosDeSistema.ValorDeParametroAsBool("HABILITAR_CONTRATOS_DE_SERVICOS_INTERNOS"))
                {
                    var lancamentoContabil = ordem.ContabilizaPrestacaoDeServicosInterna();
                    db.LancamentosContabeis.Salva(lancamentoContabil);
                    db.SubmitChanges();
                }
                new TransacaoRealizadaService().Salva(sessionId, "ORDENS DE SERVIÇO", "ENCERRAMENTO", encerramentoDeOrdemDeServicoDTO.IdOrdemDeServico);
                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(ordem.Identificador) };
            }
            catch (Exception exception)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exception.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Passes the payment situation string unchanged to the reader. Errors propagate to the
        /// caller.
        /// </summary>
        public ApiResponseDTO ListaOrdensDeServicosTerceirizadas(string sessionId, string situacaoDePagamento)
        {
            try
            {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                var ordensTerceirizadas = new OrdensDeServicosTerceirizadasReader().Lista(situacaoDePagamento);
                return new ApiResponseDTO {IsSucesso = true, Dados = JsonConvert.SerializeObject(ordensTerceirizadas)};
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Returns the reader's input withdrawal suggestion for one order. Errors propagate to the
        /// caller.
        /// </summary>
        public ApiResponseDTO ConsultaSugestaoDeRetiradaDeInsumos(string sessionId, string idOrdem)
        {
            try
            {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                var retirada = new OrdemDeServicoReader().ConsultaSugestaoDeRetiradaDeInsumos(idOrdem.ToInt());
                return new ApiResponseDTO{IsSucesso = true, Dados = JsonConvert.SerializeObject(retirada)};
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Withdraws inputs for an order. It builds and saves stock movements, checks balances,
        /// posts accounting entries and updates IRPF entries, all in one transaction.
        /// </summary>
        public ApiResponseDTO RetiraInsumos(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var db = new Repositorio();
                var retiradaDTO = JsonConvert.DeserializeObject<MovimentacaoDeInsumosDTO>(
                    new StreamReader(inputStream).ReadToEnd());
                var ordem = db.OrdensDeServicos.ConsultaOrdem(retiradaDTO.IdOrdemDeServico);
                if (ordem == null) throw new Exception("Ordem de serviço não encontrada!");
                ordem.Repositorio = db;
                var movimentos = ordem.BaixaEstoques(retiradaDTO);
                db.MovimentosDeEstoque.SalvaMovimentos(movimentos);
                db.SubmitChanges();
                // The balance check runs after SubmitChanges, inside the open transaction. If it
                // throws, the rollback removes the movements just written.
                db.SaldosDeEstoque.Valida(movimentos);
                // Accounting entries are built from both the request and the saved movements.
                var lancamentos = ordem.ContabilizaRetiradasDeEstoque(retiradaDTO, movimentos);
                db.LancamentosContabeis.Salva(lancamentos);
                db.SubmitChanges();
                // IRPF entries are updated from the accounting entries only after those entries
                // have been submitted.
                new LancamentoIRPFService(db).AtualizaLancamentoIRPF(lancamentos);
                // The audit entry receives the IdOrigem of each movement rather than the order id.
                new TransacaoRealizadaService().Salva(sessionId, "ORDENS DE SERVIÇO", "RETIRADA", movimentos.Select(m => m.IdOrigem));
                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO{IsSucesso = true};
            }
            catch (Exception exception)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exception.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Adds one approval to an order. It refuses once the required count is reached, and it
        /// refuses users who appear in the order's log as creator, editor or earlier approver.
        /// </summary>
        public ApiResponseDTO AprovaOrdemDeServico(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var db = new Repositorio();
                var usuario = db.Usuarios.ConsultaUsuarioDaSessao();
                var idDaOrdem = JsonConvert.DeserializeObject<int>(new StreamReader(inputStream).ReadToEnd());
                var ordem = db.OrdensDeServicos.ConsultaOrdem(idDaOrdem);
                ordem.Repositorio = db;
                // For example, with the parameter at 2, an order already holding 2 approvals is
                // refused, and one holding 1 moves to 2.
                var quantidadeDeAprovacoesParaOrdem = db.ParametrosDeSistema.ValorDeParametroAsInt(
                    "QUANTIDADE_DE_APROVACOES_PARA_OS");
                if (ordem.NumeroDeAprovacoes >= quantidadeDeAprovacoesParaOrdem)
                    throw new Exception("A ordem já contém as aprovações necessárias!");
                // The user check matches by name against the inclusion, change and approval entries
                // logged for this order. A user who created or edited the order is therefore
                // refused as well.
                var transacoes = db.TransacoesRealizadas.ListaTransacoes("ORDENS DE SERVIÇO", idDaOrdem);
                if (transacoes.Any(t => t.NomeDoUsuario == usuario.Nome && new[] { "INCLUSÃO", "ALTERAÇÃO", "APROVAÇÃO" }.Contains(t.Operacao)))
                    throw new Exception("Um usuário só pode aprovar cada OS uma única vez!");
                // The counter is raised and saved. The APROVAÇÃO entry logged next is what blocks
                // this user from approving the same order again.
                ordem.NumeroDeAprovacoes += 1;
                db.OrdensDeServicos.SalvaOrdem(ordem);
                db.SubmitChanges();
                new TransacaoRealizadaService().Salva(sessionId, "ORDENS DE SERVIÇO", "APROVAÇÃO", idDaOrdem);
                WorkingUnit.CommitTransaction();
                return new ApiResponseDTO {IsSucesso = true};
            }
            catch (Exception exception)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO {IsSucesso = false, Mensagem = exception.Message};
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Loads the order, attaches the Repositorio and serializes its Balanco. There is no catch,
        /// so errors propagate.
        /// </summary>
        public ApiResponseDTO ConsultaBalancoDeOrdemDeServico(string sessionId, string idOrdem)
        {
            try
            {
                SessionController.ValidateSession(sessionId);
                WorkingUnit.Init(sessionId);
                var db = new Repositorio();
                var ordem = db.OrdensDeServicos.ConsultaOrdem(idOrdem.ToInt());
                ordem.Repositorio = db;
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(ordem.Balanco)};
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// The body is the filter DTO as JSON. Validation runs before the try, while reader and
        /// JSON errors come back as error messages.
        /// </summary>
        public ApiResponseDTO ConsultaQuadroDeInsumosAplicados(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);
                var filtroDoRelatorioDTO = JsonConvert.DeserializeObject<FiltroDoQuadroDeInsumosAplicadosDTO>(new StreamReader(inputStream).ReadToEnd());
                var relatorioDTO = new QuadroDeInsumosAplicadosReader().Consulta(filtroDoRelatorioDTO);
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(relatorioDTO) };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Follows the same filter-body pattern as ConsultaQuadroDeInsumosAplicados, using the
        /// per-worker production reader.
        /// </summary>
        public ApiResponseDTO ListaProducaoPorColaborador(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);
                var filtroDto = JsonConvert.DeserializeObject<FiltroDaProducaoPorColaboradorDTO>(new StreamReader(inputStream).ReadToEnd());
                var relatorioDto = new ProducaoPorColaboradorReader().ListaProducao(filtroDto);
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(relatorioDto) };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Follows the same filter-body pattern, using the pesticide application report reader.
        /// </summary>
        public ApiResponseDTO ListaAplicacoesDeDefensivos(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            try
            {
                WorkingUnit.Init(sessionId);
                var filtroDto = JsonConvert.DeserializeObject<FiltroDoRelatorioDeAplicacoesDeDefensivosDTO>(new StreamReader(inputStream).ReadToEnd());
                var relatorioDto = new RelatorioDeAplicacoesDeDefensivosReader().ListaAplicacoes(filtroDto);
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(relatorioDto) };
            }
            catch (Exception ex)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Saves an input application card and reposts its stock and accounting. The earlier
        /// postings are cleared, the card is updated, the affected stock cards are locked and
        /// posted, and then the accounting entries and events are saved.
        /// </summary>
        public ApiResponseDTO SalvaFichaDeAplicacaoDeInsumos(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            var fichaDeEstoqueLockControl = new FichaDeEstoqueLockControl();
            // Holds the location id and the item ids while their stock cards are locked. A null
            // value means there is nothing left to release.
            Tuple<int, List<int>> fichasBloqueadas = null;
            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                var db = new Repositorio();
                var dadosDaFichaDTO = JsonConvert.DeserializeObject<FichaDeAplicacaoDeInsumosDTO>(
                    new StreamReader(inputStream).ReadToEnd());
                var ficha = dadosDaFichaDTO.Id == 0
                    ? new FichaDeAplicacaoDeInsumosBO()
                    : db.FichasDeAplicacaoDeInsumos.ConsultaFicha(dadosDaFichaDTO.Id);
                if (ficha == null) throw new Exception("Ficha não encontrada!");
                ficha.Repositorio = db;
                // The earlier postings are cleared before Atualiza, using the applications as they
                // were stored. Movements are removed by application ids under AplicacaoDeInsumos,
                // and accounting entries by the card id under FichaDeAplicacaoDeInsumos.
                db.MovimentosDeEstoque.ExcluiMovimentos("AplicacaoDeInsumos", ficha.Aplicacoes.Select(a => a.Id));
                db.LancamentosContabeis.Exclui("FichaDeAplicacaoDeInsumos", ficha.Id);
                db.SubmitChanges();
                ficha.Atualiza(dadosDaFichaDTO);
                db.FichasDeAplicacaoDeInsumos.SalvaFicha(ficha);
                db.SubmitChanges();
                // Item ids are made distinct. For example, applications of items 4, 4 and 9 lock
                // and load the stock cards for [4, 9] at the card's location.
                var idsDosItens = ficha.Aplicacoes.Select(a => a.IdItemDeEstoque).Distinct().ToList();
                // A false result fails the save with a retry message, and fichasBloqueadas stays
                // null.
                if (!fichaDeEstoqueLockControl.BloqueiaFichas(ficha.IdLocalDeArmazenagem, idsDosItens))
                    throw new Exception("Ficha(s) de estoque em uso. Aguarde alguns segundos e tente novamente!");
                // Recorded right after the lock succeeds, so the finally block releases the cards
                // if a later step throws.
                fichasBloqueadas = Tuple.Create(ficha.IdLocalDeArmazenagem, idsDosItens);
                // Stock cards are loaded for the card's location, the distinct items and the
                // application date.
                var fichasDeEstoque = db.FichasDeEstoque.ListaFichas(ficha.IdLocalDeArmazenagem, idsDosItens, ficha.DataDaAplicacao);
                db.Associa(fichasDeEstoque);
                var eventos = ficha.BaixaEstoques(fichasDeEstoque);
                db.FichasDeEstoque.SalvaFichas(fichasDeEstoque);
                db.SubmitChanges();
                // Released once the stock cards are submitted, before accounting. Clearing
                // fichasBloqueadas stops a second release in the finally block.
                fichaDeEstoqueLockControl.DesbloqueiaFichas(ficha.IdLocalDeArmazenagem, idsDosItens);
                fichasBloqueadas = null;
                // Accounting entries are built only after the stock postings have been saved.
                var lancamentos = ficha.Contabiliza();
                db.LancamentosContabeis.Salva(lancamentos);
                db.SubmitChanges();
                if (eventos.Any())
                {
                    db.Eventos.SalvaEventos(eventos);
                    db.SubmitChanges();
                }
                new TransacaoRealizadaService().Salva(
                    sessionId, 
                    "FICHAS DE APLICAÇÃO DE INSUMOS", 
                    dadosDaFichaDTO.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO", ficha.Id);
                WorkingUnit.CommitTransaction();
                // Runs after CommitTransaction and outside the transaction. It passes the events,
                // even an empty list, with the database name of the current WorkingUnit
                // connection.
                EventosService.IncluiEventos(WorkingUnit.GetDb().Connection.Database, eventos);
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(ficha.Identificador) };
            }
            catch (Exception exception)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exception.Message };
            }
            finally
            {
                // Cards this request locked and did not release are released on failure too.
                if (fichasBloqueadas != null)
                    fichaDeEstoqueLockControl.DesbloqueiaFichas(fichasBloqueadas.Item1, fichasBloqueadas.Item2);
                WorkingUnit.FinalizeWork();
            }
        }
    }
}
