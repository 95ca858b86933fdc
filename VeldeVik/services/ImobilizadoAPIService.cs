/*
 * Exposes fixed-asset operations as service methods that each validate the session, open a working
 * unit, read JSON from the request stream or take a string id, call a reader or repository, and
 * wrap the outcome in an ApiResponseDTO with the data serialized into Dados. Writing methods start
 * a transaction, call SubmitChanges, record an audit entry through TransacaoRealizadaService and
 * only then commit. Any exception inside the try becomes a failed response carrying its message,
 * after a rollback in most methods, and FinalizeWork runs in finally. Most methods validate the
 * session before the try, so an exception thrown there leaves the method without a response object
 * and without reaching FinalizeWork.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Domain.Imobilizado;
using DataAccess.Reader;
using Newtonsoft.Json;
using DataAccess.Context;
using System.IO.Compression;
using Domain;
using Constants.VO;
using Domain.Compras;
using BusinessObjects.service;
using Infra.TypeExtension;
using System.ServiceModel.Configuration;
using System.ServiceModel;
using DataTransfer.Proxy;
using OrdemDeServicoBO = Domain.Estoques.OrdemDeServicoBO;
using Domain.Frota;
using Domain.Estoques;
using Domain.normalizer;
using DataTransfer.DTO;

namespace VeldeVik.services
{
    public class ImobilizadoAPIService : IImobilizadoAPIService
    {
        /// <summary>
        /// Reads a period filter from the body, lists maintenance records through
        /// ManutencoesDeAtivoFixoReader and returns them serialized; nothing is written and no
        /// transaction is started.
        /// </summary>
        public ApiResponseDTO ListaManutencoesDeAtivoFixo(string sessionId, Stream inputStream)
        {
            // Runs before Init and outside the try, so if it throws, the working unit is never
            // opened and the finally block is not entered.
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                // The body is read to the end as one string; a malformed body makes
                // DeserializeObject throw inside the try and turns into a failed response.
                var inputString = new StreamReader(inputStream).ReadToEnd();

                var filtro = JsonConvert.DeserializeObject<BasicPeriodoDTO>(inputString);

                ManutencoesDeAtivoFixoDTO manutencoes = new ManutencoesDeAtivoFixoReader().ListaManutencoes(filtro);

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(manutencoes) };                    
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();

                return new ApiResponseDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// The id arrives as text and is converted with ToInt; here validation sits inside the try,
        /// so a failed check becomes a failed response, and FinalizeWork runs even when Init was
        /// not reached.
        /// </summary>
        public ApiResponseDTO ConsultaManutencaoDeAtivoFixo(string sessionId, string idManutencao)
        {
            try
            {
                SessionController.ValidateSession(sessionId);

                WorkingUnit.Init(sessionId);

                var manutencao = new ManutencaoDeAtivoFixoReader().ConsultaManutencao(idManutencao.ToInt());

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(manutencao) };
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
        /// Creates or updates one maintenance record: Id 0 in the body builds a new
        /// ManutencaoDeAtivoFixoBO, any other Id loads the stored one, and an Id that loads nothing
        /// raises 'Manutenção não encontrada!'.
        /// </summary>
        public ApiResponseDTO SalvaManutencaoDeAtivoFixo(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // The save, SubmitChanges and the audit entry all run after this call, so an
                // exception in any of them reaches the rollback in the catch before the commit.
                WorkingUnit.StartTransaction();

                var repositorio = new Repositorio();

                var inputString = new StreamReader(inputStream).ReadToEnd();

                var manutencaoDTO = JsonConvert.DeserializeObject<ManutencaoDeAtivoFixoDTO>(inputString);

                var manutencaoBO = manutencaoDTO.Id == 0 ? new ManutencaoDeAtivoFixoBO() : repositorio.ManutencoesDeAtivoFixo.ConsultaManutencao(manutencaoDTO.Id);

                if (manutencaoBO == null)
                    throw new Exception("Manutenção não encontrada!");

                // Keeps any repository the object already holds and assigns this request's
                // instance only when none is set, before Atualiza copies the DTO onto the object.
                manutencaoBO.Repositorio = manutencaoBO.Repositorio ?? repositorio;

                manutencaoBO.Atualiza(manutencaoDTO);

                repositorio.ManutencoesDeAtivoFixo.SalvaManutencao(manutencaoBO);

                repositorio.SubmitChanges();

                // The label comes from the incoming Id, not from the saved object: Id 0 gives
                // INCLUSÃO, while for example Id 42 gives ALTERAÇÃO.
                var acao = (manutencaoDTO.Id == 0) ? "INCLUSÃO" : "ALTERAÇÃO";

                // Runs after SubmitChanges and passes manutencaoBO.Id rather than the DTO's Id,
                // which is 0 for an insert.
                new TransacaoRealizadaService().Salva(sessionId, "MANUTENÇÕES DO ATIVO FIXO", acao, manutencaoBO.Id);

                WorkingUnit.CommitTransaction();

                // The response carries the object's Identificador, serialized as JSON, rather than
                // its numeric Id.
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(manutencaoBO.Identificador) };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();

                return new ApiResponseDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Deletes every maintenance whose id is in the JSON integer array of the body, inside one
        /// transaction, and writes a single EXCLUSÃO audit entry with the whole id list.
        /// </summary>
        public ApiResponseDTO ExcluiManutencoesDeAtivoFixo(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repositorio = new Repositorio();

                var inputString = new StreamReader(inputStream).ReadToEnd();

                // A body such as [3, 8] names two records; the same sequence goes to the
                // repository and to the audit call.
                var idsManutencoes = JsonConvert.DeserializeObject<IEnumerable<int>>(inputString);

                repositorio.ManutencoesDeAtivoFixo.ExcluiManutencoes(idsManutencoes);

                repositorio.SubmitChanges();

                new TransacaoRealizadaService().Salva(sessionId, "MANUTENÇÕES DO ATIVO FIXO", "EXCLUSÃO", idsManutencoes);

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();

                return new ApiResponseDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Lists depreciations for the filter, then hands the result to
        /// DepreciacoesNormalizer.Normalize and serializes that same object, so whatever Normalize
        /// changes in it reaches the client.
        /// </summary>
        public ApiResponseDTO ListaDepreciacoes(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                var inputString = new StreamReader(inputStream).ReadToEnd();

                var filtro = JsonConvert.DeserializeObject<FiltroDepreciacoesDTO>(inputString);

                var depreciacoes = new DepreciacoesReader().ListaDepreciacoes(filtro);

                DepreciacoesNormalizer.Normalize(depreciacoes);

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(depreciacoes) };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();

                return new ApiResponseDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Takes no body or filter and returns whatever ItensDeImobilizadoProxyReader.ListaItens
        /// yields; validation is inside the try, so a failed check becomes a failed response.
        /// </summary>
        public ApiResponseDTO ListaItensDoImobilizadoProxy(string sessionId)
        {
            try
            {
                SessionController.ValidateSession(sessionId);

                WorkingUnit.Init(sessionId);

                var itens = new ItensDeImobilizadoProxyReader().ListaItens();

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(itens) };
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
        /// Deletes one fixed-asset item whose id is the bare JSON integer in the body, refusing
        /// while linked records exist and unlinking invoice lines that point to it with Destino
        /// 'Imobilizado'.
        /// </summary>
        public ApiResponseDTO ExcluiItemDoImobilizado(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repositorio = new Repositorio();

                var inputString = new StreamReader(inputStream).ReadToEnd();

                var idItem = JsonConvert.DeserializeObject<int>(inputString);

                // Each kind of dependency is checked in turn and the first one found throws
                // InvalidOperationException with its own message, so the client learns only of the
                // first blocking kind; the catch rolls back and returns that message.
                var abastecimentos = repositorio.AbastecimentosDeCombustiveis.ListaAbastecimentosRelacionadosAoItemDeImobilizado(idItem);

                if (abastecimentos.Any())
                    throw new InvalidOperationException("Não é possível excluir o item pois existem abastecimentos de combustíveis relacionados!");

                var maquinasDeOrdens = repositorio.OrdensDeServicos.ListaMaquinasRelacionadasAItemDeImobilizado(idItem);

                if (maquinasDeOrdens.Any())
                    throw new InvalidOperationException("Não é possível excluir o item pois existem ordens de serviços relacionadas!");

                var apontamentosDeOrdens = repositorio.OrdensDeServicos.ListaApontamentosRelacionadosAItemDeImobilizado(idItem);

                if (apontamentosDeOrdens.Any())
                    throw new InvalidOperationException("Não é possível excluir o item pois existem apontamentos de operações relacionados!");

                var ordensDeCompras = repositorio.OrdensDeCompras.ListaOrdensRelacionadasAoItemdeImobilizado(idItem);

                if (ordensDeCompras.Any())
                    throw new InvalidOperationException("Não é possível excluir o item pois existem ordens de compras relacionadas!");

                var requisicoesDeCompras = repositorio.RequisicoesDeCompras.ListaRequisicoesRelacionadasAoItemdeImobilizado(idItem);

                if (requisicoesDeCompras.Any())
                    throw new InvalidOperationException("Não é possível excluir o item pois existem requisições de compras relacionadas!");

                var requisicoesDeMateriais = repositorio.RequisicoesDeMateriais.ListaRequisicoesRelacionadasAoItemdeImobilizado(idItem);

                if (requisicoesDeMateriais.Any())
                    throw new InvalidOperationException("Não é possível excluir o item pois existem requisições de materiais relacionadas!");

                var manutencoesAgendadas = repositorio.ManutencoesAgendadas.ListaManutencoesAgendadasParaItemDeImobilizado(idItem);

                if (manutencoesAgendadas.Any())
                    throw new InvalidOperationException("Não é possível excluir o item pois existem manutenções agendadas!");

                // Depreciation movements are tested before the general check so they get their own
                // message: an item with one depreciation and two other movements reports
                // depreciações, one with only other movements reports movimentos.
                var movimentos = repositorio.MovimentosDeImobilizado.ListaMovimentosDoItemDeImobilizado(idItem);

                if (movimentos.Any(m => m.IdTipo == TipoDeMovimentoDeImobilizadoVO.Depreciacao.Id))
                    throw new InvalidOperationException("Não é possível excluir o item pois existem depreciações relacionadas!");

                if (movimentos.Any())
                    throw new InvalidOperationException("Não é possível excluir o item pois existem movimentos relacionados!");

                // A line of any of these notes that points to this item with a Destino other than
                // 'Imobilizado' blocks deletion; the whole list is checked before any note is
                // changed.
                var notas = repositorio.NotasFiscaisDeCompra.ListaNotasRelacionadasAItemDeImobilizado(idItem);

                foreach (var notaFiscal in notas)
                {
                    if (notaFiscal.Itens.Any(i => i.IdItemDeImobilizado == idItem && i.Destino != "Imobilizado"))
                        throw new InvalidOperationException("Não é possível excluir o item pois existem notas fiscais relacionadas!");
                }

                // Second pass over the same notes: matching lines with Destino 'Imobilizado' get
                // IdItemDeImobilizado set to null, and only notes that had such a line are saved,
                // so the invoices stay while losing their link to the item.
                foreach (var notaFiscal in notas)
                {
                    if (notaFiscal.Itens.Any(i => i.IdItemDeImobilizado == idItem && i.Destino == "Imobilizado"))
                    {
                        foreach (var item in notaFiscal.Itens.Where(i => i.IdItemDeImobilizado == idItem && i.Destino == "Imobilizado"))                            
                            item.IdItemDeImobilizado = null;                                                           

                        repositorio.NotasFiscaisDeCompra.SalvaNota(notaFiscal);

                        // Submits once per changed note inside the transaction, so the cleared
                        // links are written before ExcluiItem runs.
                        repositorio.SubmitChanges();
                    }
                }                    

                // Reached only when every check passed and the invoice links were cleared; the
                // audit entry then records the item id under INVENTÁRIO DO IMOBILIZADO before the
                // commit.
                repositorio.ItensDoImobilizado.ExcluiItem(idItem);

                repositorio.SubmitChanges();

                new TransacaoRealizadaService().Salva(sessionId, "INVENTÁRIO DO IMOBILIZADO", "EXCLUSÃO", idItem);

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();

                return new ApiResponseDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Applies one residual-value rate to the items listed in the body through the repository
        /// and logs a single change covering all those ids.
        /// </summary>
        public ApiResponseDTO SalvaTaxaDeValorResidual(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repositorio = new Repositorio();

                var inputString = new StreamReader(inputStream).ReadToEnd();

                var alteracao = JsonConvert.DeserializeObject<AlteracaoDeTaxaDeValorResidualDTO>(inputString);

                repositorio.ItensDoImobilizado.SalvaTaxaDeValorResidual(alteracao);

                repositorio.SubmitChanges();

                // The text formats Taxa with ##0.00, so 7.5 is written with two decimals as 7.50,
                // the separator following the current culture; IdsItens is turned into an array
                // for the call.
                new TransacaoRealizadaService().Salva(sessionId, "DEPRECIAÇÕES", "ALTERAÇÃO", alteracao.IdsItens.ToArray(), $"Taxa de valor residual alterada para {alteracao.Taxa:##0.00}%");

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();

                return new ApiResponseDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Sets the depreciation debit account on the listed items; the account is loaded after
        /// SubmitChanges only to build the audit text from its Classificacao and Nome.
        /// </summary>
        public ApiResponseDTO SalvaContaDebitoDepreciacao(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repositorio = new Repositorio();

                var inputString = new StreamReader(inputStream).ReadToEnd();

                var alteracao = JsonConvert.DeserializeObject<AlteracaoDeContaContabilDeImobilizadoDTO>(inputString);

                repositorio.ItensDoImobilizado.SalvaContaDebitoDepreciacao(alteracao);

                repositorio.SubmitChanges();

                // An exception while loading the account or building the text still falls in the
                // try, so the change already submitted is rolled back rather than committed.
                var conta = repositorio.ContasContabeis.ConsultaConta(alteracao.IdConta);

                new TransacaoRealizadaService().Salva(sessionId, "DEPRECIAÇÕES", "ALTERAÇÃO", alteracao.IdsItens.ToArray(), $"Conta de débito da depreciação alterada para {conta.Classificacao} - {conta.Nome}");

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();

                return new ApiResponseDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Same sequence as SalvaContaDebitoDepreciacao for the credit account; only the repository
        /// call and the audit wording differ.
        /// </summary>
        public ApiResponseDTO SalvaContaCreditoDepreciacao(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repositorio = new Repositorio();

                var inputString = new StreamReader(inputStream).ReadToEnd();

                var alteracao = JsonConvert.DeserializeObject<AlteracaoDeContaContabilDeImobilizadoDTO>(inputString);

                repositorio.ItensDoImobilizado.SalvaContaCreditoDepreciacao(alteracao);

                repositorio.SubmitChanges();

                var conta = repositorio.ContasContabeis.ConsultaConta(alteracao.IdConta);

                new TransacaoRealizadaService().Salva(sessionId, "DEPRECIAÇÕES", "ALTERAÇÃO", alteracao.IdsItens.ToArray(), $"Conta de crédito da depreciação alterada para {conta.Classificacao} - {conta.Nome}");

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();

                return new ApiResponseDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Returns the history from HistoricoDeHorimetroOdometroReader for one item, its id parsed
        /// with ToInt; nothing is written and the catch attempts no rollback.
        /// </summary>
        public ApiResponseDTO ConsultaHistoricoDeHorimetroOdometro(string sessionId, string idItemDeImobilizado)
        {
            try
            {
                SessionController.ValidateSession(sessionId);

                WorkingUnit.Init(sessionId);

                var historico = new HistoricoDeHorimetroOdometroReader().ConsultaHistorico(idItemDeImobilizado.ToInt());

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(historico) };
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
        /// Read-only listing from CustosDeManutencaoAnaliticoReader for the filter in the body,
        /// with the same validation, error handling and finalization as
        /// ListaManutencoesDeAtivoFixo.
        /// </summary>
        public ApiResponseDTO ListaCustosDeManutencaoAnalitico(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                var inputString = new StreamReader(inputStream).ReadToEnd();

                var filtro = JsonConvert.DeserializeObject<FiltroDeCustosDeManutencaoAnaliticoDTO>(inputString);

                var custosDeManutencao = new CustosDeManutencaoAnaliticoReader().Lista(filtro);

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(custosDeManutencao) };
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();

                return new ApiResponseDTO { IsSucesso = false, Mensagem = ex.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }
    }
}
