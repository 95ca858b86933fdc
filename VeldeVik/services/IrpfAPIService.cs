/*
 * Serves IRPF and EFD ICMS/IPI requests: each method reads a JSON request body, converts it into a
 * filter, command or DTO, hands it to a reader or business object, and wraps the result in an
 * ApiResponseDTO. All methods start a per-session unit of work with WorkingUnit.Init and call
 * WorkingUnit.FinalizeWork in a finally block. Methods that only read data stop there. Methods
 * that write also start a transaction, submit repository changes and commit before returning. Any
 * exception thrown inside the try block becomes an IsSucesso = false response carrying the
 * exception message instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BusinessObjects.service;
using DataAccess.Context;
using DataAccess.Reader;
using DataTransfer.Command;
using DataTransfer.DTO;
using Domain.IRPF;
using Infra.TypeExtension;
using Newtonsoft.Json;

namespace VeldeVik.services
{
    public class IrpfAPIService : IIrpfAPIService
    {
        /// <summary>
        /// Returns the entries matching the filter, as a JSON string in Dados, or the error message
        /// when the filter cannot be read or the query throws.
        /// </summary>
        public ApiResponseDTO ListaLancamentos(string sessionId, Stream inputStream)
        {
            // This runs before the try block, so a session failure here propagates to the caller
            // and the finally block with FinalizeWork does not run.
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                // Reads the whole body as text. An empty body deserializes to null, and that null
                // filter is passed on to the reader unchanged.
                var textoRequisicao = new StreamReader(inputStream).ReadToEnd();
                var filtroDoLancamento = JsonConvert.DeserializeObject<FiltroDeLancamentosIRPFDTO>(textoRequisicao);

                var dto = new LancamentoIRPFReader().ListaLancamentos(filtroDoLancamento);

                // Dados holds the DTO already serialized to JSON, so the client receives a JSON
                // string nested inside the response.
                return new ApiResponseDTO()
                {
                    IsSucesso = true,
                    Dados = JsonConvert.SerializeObject(dto)
                };
            }
            catch (Exception e)
            {
                return new ApiResponseDTO() {IsSucesso = false, Mensagem = e.Message};
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Links entries to a rural property under a single transaction and reports only success or
        /// failure, with no data in the response.
        /// </summary>
        public ApiResponseDTO VinculaLancamentosAImovelRural(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);
            
            try
            {
                WorkingUnit.Init(sessionId);

                // The transaction starts before the repository is created and before the body is
                // read, so all changes made through the repository fall inside it.
                WorkingUnit.StartTransaction();
                
                var repositorio = new Repositorio();

                var textoRequisicao = new StreamReader(inputStream).ReadToEnd();
                var command = JsonConvert.DeserializeObject<VinculacaoDeImovelRuralCommand>(textoRequisicao);

                // Vincula records its changes in the shared repository. SubmitChanges then writes
                // them, and CommitTransaction makes them permanent. If either step throws, the
                // commit is skipped and the catch block returns the error.
                new VinculadorDeImovelRural(repositorio, command, sessionId).Vincula();
                repositorio.SubmitChanges();

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO() {IsSucesso = true};
            }
            catch (Exception e)
            {
                return new ApiResponseDTO() {IsSucesso = false, Mensagem = e.Message};
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Uses the same read-only pattern as ListaLancamentos, with an LCDPR filter and
        /// LCDPRLayoutAlterDataReader.Lista.
        /// </summary>
        public ApiResponseDTO ListaLCDPRLayoutAlterData(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                var textoRequisicao = new StreamReader(inputStream).ReadToEnd();
                var filtroDoLCDPR = JsonConvert.DeserializeObject<FiltroDoLCDPRDTO>(textoRequisicao);

                var dto = new LCDPRLayoutAlterDataReader().Lista(filtroDoLCDPR);

                return new ApiResponseDTO()
                {
                    IsSucesso = true,
                    Dados = JsonConvert.SerializeObject(dto)
                };
            }
            catch (Exception e)
            {
                return new ApiResponseDTO() {IsSucesso = false, Mensagem = e.Message};
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Uses the same read-only pattern, returning the trial balance built by
        /// BalanceteIRPFReader from the deserialized filter.
        /// </summary>
        public ApiResponseDTO ConsultaBalancete(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                var textoRequisicao = new StreamReader(inputStream).ReadToEnd();
                var filtroDoReader = JsonConvert.DeserializeObject<FiltroDoBalanceteIRPFDTO>(textoRequisicao);

                var dto = new BalanceteIRPFReader().ConsultaBalancete(filtroDoReader);

                return new ApiResponseDTO()
                {
                    IsSucesso = true,
                    Dados = JsonConvert.SerializeObject(dto)
                };
            }
            catch (Exception e)
            {
                return new ApiResponseDTO() {IsSucesso = false, Mensagem = e.Message};
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Unlike the other methods, this one takes the company id as a string instead of a request
        /// body.
        /// </summary>
        public ApiResponseDTO ListaExportacoesEfdIcmsIpi(string sessionId, string idEmpresa)
        {
            try
            {
                // Session validation sits inside the try block here. A failure therefore becomes a
                // failed response, and FinalizeWork still runs even though Init was not reached.
                SessionController.ValidateSession(sessionId);
                
                WorkingUnit.Init(sessionId);

                // ToInt converts the string id before the listing, so a failed conversion is
                // reported through the catch block.
                var exportacoesEFD = new ExportacaoEFDReader().ListaExportacoes(idEmpresa.ToInt());

                return new ApiResponseDTO()
                {
                    IsSucesso = true,
                    Dados = JsonConvert.SerializeObject(exportacoesEFD)
                };
            }
            catch (Exception e)
            {
                return new ApiResponseDTO() {IsSucesso = false, Mensagem = e.Message};
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public ApiResponseDTO GeraExportacaoEfdIcmsIpi(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();
                
                var repositorio = new Repositorio();

                var textoRequisicao = new StreamReader(inputStream).ReadToEnd();
                var dto = JsonConvert.DeserializeObject<ExportacaoEFDDTO>(textoRequisicao);

                // The DTO returned by Exporta replaces the request DTO, and its values are the
                // ones loaded into the new business object.
                dto = new ExportacaoEFDService().Exporta(dto);
                var exportacao = new ExportacaoEFDBO();

                exportacao.Atualiza(dto);

                repositorio.ExportacoesEFD.SalvaExportacao(exportacao);
                repositorio.SubmitChanges();

                // The Id is copied from the business object only after SalvaExportacao and
                // SubmitChanges. The response therefore carries the Id the object holds once it
                // has been saved.
                dto.Id = exportacao.Id;

                // The record of the completed export is saved before the commit, so it belongs to
                // the same transaction as the export itself.
                new TransacaoRealizadaService().Salva(sessionId, "EXPORTAÇÃO EFD", "EXPORTAÇÃO", exportacao.Id);
                
                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO()
                {
                    IsSucesso = true,
                    Dados = JsonConvert.SerializeObject(dto)
                };
            }
            catch (Exception e)
            {
                return new ApiResponseDTO() {IsSucesso = false, Mensagem = e.Message};
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Deletes the exports whose ids come as a JSON array of integers, then logs the deletion
        /// and returns the same id list.
        /// </summary>
        public ApiResponseDTO ExcluiExportacoesEfdIcmsIpi(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                WorkingUnit.StartTransaction();
                
                var repositorio = new Repositorio();

                var textoRequisicao = new StreamReader(inputStream).ReadToEnd();
                var idExportacoes = JsonConvert.DeserializeObject<List<int>>(textoRequisicao);

                // The exclusion and the log entry written later are both committed together by
                // CommitTransaction, or neither is committed if any step throws first.
                repositorio.ExportacoesEFD.ExcluiExportacoes(idExportacoes);

                repositorio.SubmitChanges();

                new TransacaoRealizadaService().Salva(sessionId, "EXPORTAÇÃO EFD", "EXCLUSÃO", idExportacoes);
                
                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO()
                {
                    IsSucesso = true,
                    Dados = JsonConvert.SerializeObject(idExportacoes)
                };
            }
            catch (Exception e)
            {
                return new ApiResponseDTO() {IsSucesso = false, Mensagem = e.Message};
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }
    }
}
