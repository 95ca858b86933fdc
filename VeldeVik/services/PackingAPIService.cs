/*
 * Exposes packing-house operations to a web backend. Each method takes text or a JSON request
 * stream and returns an ApiResponseDTO. Every method validates the session before its try block,
 * calls WorkingUnit.Init as the first step inside it, and calls WorkingUnit.FinalizeWork in
 * finally. Read methods convert a text id with ToInt, call a reader class and put its serialized
 * result in Dados. Write methods deserialize a DTO, load or create the business object, apply the
 * DTO through Atualiza, save through a Repositorio with SubmitChanges and commit through
 * WorkingUnit; some also post stock movements and accounting entries in that same unit of work.
 * Any exception caught becomes IsSucesso false with its message in Mensagem.
 */
namespace VeldeVik.services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using BusinessObjects.service;
    using DataAccess.Context;
    using DataAccess.Reader;
    using DataTransfer.DTO;
    using Domain.Packing;
    using Infra.TypeExtension;
    using Newtonsoft.Json;

    /// <summary>
    /// this services method are used by the web sage backend
    /// all the methods must have a correct sessionId
    /// </summary>
    public class PackingAPIService : IPackingAPIService
    {
        /// <inheritdoc />
        public ApiResponseDTO ListaPackingHouses(string sessionId)
        {
            // This runs outside the try, so if ValidateSession throws, the exception leaves the
            // method instead of becoming a failed ApiResponseDTO, and FinalizeWork is not reached
            // because Init has not run either. The same order is kept in every method of this
            // class.
            SessionController.ValidateSession(sessionId);

            try
            {
                // Init prepares the unit of work for this session before any reader or repository
                // is created; its partner FinalizeWork in the finally block runs whether the read
                // returns or throws.
                WorkingUnit.Init(sessionId);
                var lista = new PackingHouseReader().ListaPackingHouses();

                // Dados carries the list already serialized to a JSON string, not the list object,
                // and IsSucesso marks the call as successful even when the list is empty.
                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(lista), IsSucesso = true };
            }
            catch (Exception exc)
            {
                // Only the exception's Message reaches the caller; the exception type and any
                // inner exception are not included in the response.
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                // The finally block runs after the return value has been computed, so the response
                // built in try or catch is still the one returned.
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO ConsultaPackingHouse(string sessionId, string idPacking)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // The id arrives as text and is converted with the ToInt extension before the
                // reader is called; if that conversion or the query throws, the catch below turns
                // it into a failed response.
                var packing = new PackingHouseReader().ConsultaPacking(idPacking.ToInt());

                // There is no null check here: if the reader returns null, JsonConvert writes the
                // text null into Dados and the response still reports success.
                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(packing), IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO ListaEmbaladeiras(string sessionId)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // The reader lists the embaladeiras with no filter; the request carries only the
                // session id.
                var lista = new EmbaladeiraReader().ListaEmbaladeiras();

                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(lista), IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO SalvaEmbaladeira(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // An explicit transaction is opened so that the validation below and the save
                // either commit together or are rolled back together.
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();
                // The whole request body is read to the end and deserialized as one
                // EmbaladeiraDTO; malformed JSON throws and is handled by the catch, which rolls
                // back.
                var embaladeiraDTO = JsonConvert.DeserializeObject<EmbaladeiraDTO>(new StreamReader(inputStream).ReadToEnd());
                // Id zero means a new embaladeira, so a fresh EmbaladeiraBO is created; any other
                // Id loads the stored one. For example, Id 0 builds a new object and Id 7 calls
                // ConsultaEmbaladeira(7), which can yield null when no record exists.
                var embaladeira = embaladeiraDTO.Id == 0 ? new EmbaladeiraBO() : repo.Embaladeiras.ConsultaEmbaladeira(embaladeiraDTO.Id);

                if (embaladeira == null)
                {
                    throw new Exception("Embaladeira não encontrada!");
                }

                // The DTO values are applied before the production check, but nothing is persisted
                // until SalvaEmbaladeira and SubmitChanges further down, so a rejection below
                // leaves the store unchanged.
                embaladeira.Atualiza(embaladeiraDTO);

                // Looks up boxes of production pallets that reference this embaladeira; any result
                // stops the save, so an embaladeira already used in production cannot be changed
                // through this method.
                var listaPallets = repo.PalletDaProducaoPacking.ListaCaixasDeEmbaladeira(embaladeira.Id);

                // A null list and an empty list are both treated as no use, and the save goes
                // ahead.
                if (listaPallets != null && listaPallets.Count > 0)
                {
                    throw new Exception("Embaladeira(s) associada(s) a uma ordem de produção!");
                }

                repo.Embaladeiras.SalvaEmbaladeira(embaladeira);

                // SubmitChanges sends the pending change to the database inside the open
                // transaction; CommitTransaction on the next step is what makes it permanent.
                repo.SubmitChanges();

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception exc)
            {
                // The rollback undoes anything SubmitChanges already wrote in this transaction
                // before the failure message is returned.
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO ConsultaEmbaladeira(string sessionId, string idEmbaladeira)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var embaladeira = new EmbaladeiraReader().ConsultaEmbaladeira(idEmbaladeira.ToInt());

                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(embaladeira), IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO ExcluiEmbaladeiras(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();
                // The body is a JSON array of integer ids, for example [3,5]; each id names an
                // embaladeira to delete.
                var listaId = JsonConvert.DeserializeObject<List<int>>(new StreamReader(inputStream).ReadToEnd());
                var listaEmbaladeiras = repo.Embaladeiras.ListaEmbaladeiras(listaId);

                // Comparing counts detects ids with no stored embaladeira before any delete. For
                // example, [3,5,9] where 9 does not exist returns two records, so the whole
                // request fails and nothing is removed.
                if (listaEmbaladeiras.Count != listaId.Count)
                {
                    throw new Exception("Embaladeiras não encontradas!");
                }

                // The loaded embaladeiras are handed to the repository through Associa before the
                // per-id deletes below run against that same repository.
                repo.Associa(listaEmbaladeiras);

                foreach (var id in listaId)
                {
                    // Each embaladeira is checked just before its own delete. If one of them has
                    // boxes, the exception stops the loop, and the deletes of earlier iterations
                    // are rolled back with the transaction.
                    var listaPallets = repo.PalletDaProducaoPacking.ListaCaixasDeEmbaladeira(id);

                    if (listaPallets != null && listaPallets.Count > 0)
                    {
                        throw new Exception("Embaladeira(s) associada(s) a uma ordem de produção!");
                    }

                    // Each delete is submitted on its own pass, so the box check for the next id
                    // runs against a store that already lacks the earlier ones.
                    repo.Embaladeiras.ExcluiEmbaladeira(id);
                    repo.SubmitChanges();
                }

                // The audit record is saved with the screen label, the operation label and the
                // full id list, and it is written before the commit, so an error while saving it
                // reaches the catch before the deletes are committed.
                new TransacaoRealizadaService().Salva(sessionId, "CADASTRO DE EMBALADEIRAS", "EXCLUSÃO", listaId);

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO ListaProducaoPorEmbaladeira(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // The filter DTO is deserialized from the body and passed whole to the reader;
                // this method reads no field of it.
                var filtro = JsonConvert.DeserializeObject<FiltroDaProducaoPorEmbaladeiraDTO>(new StreamReader(inputStream).ReadToEnd());
                var resultado = new ProducaoPorEmbaladeiraReader().ListaProducao(filtro);

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(resultado) };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO ListaProducaoConciliadaPorEmbaladeira(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                var filtro = JsonConvert.DeserializeObject<FiltroDaProducaoPorEmbaladeiraDTO>(new StreamReader(inputStream).ReadToEnd());
                // This calls the same ProducaoPorEmbaladeiraReader.ListaProducao with the same
                // filter type as ListaProducaoPorEmbaladeira, so for equal input both methods
                // return the same data.
                var resultado = new ProducaoPorEmbaladeiraReader().ListaProducao(filtro);

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(resultado) };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc cref="IPackingAPIService" />
        public ApiResponseDTO SalvaOrdemDeProducao(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                var repo = new Repositorio();
                // The body holds one production order DTO; Id zero on the next line means a new
                // order.
                var ordemDTO = JsonConvert.DeserializeObject<OrdemDeProducaoPackingDTO>(new StreamReader(inputStream).ReadToEnd());
                // A nonzero Id that matches no stored order makes ConsultaOrdem yield null, which
                // the check below turns into a failed response.
                var ordem = ordemDTO.Id == 0 ? new OrdemDeProducaoPackingBO() : repo.OrdemDeProducaoPacking.ConsultaOrdem(ordemDTO.Id);

                if (ordem == null)
                {
                    throw new Exception("Ordem não encontrada!");
                }

                // The order receives this request's repository before Atualiza runs, so any lookup
                // it makes through that property goes through the same repository that saves it
                // here.
                ordem.Repositorio = repo;
                ordem.Atualiza(ordemDTO);

                repo.OrdemDeProducaoPacking.SalvaOrdem(ordem);

                repo.SubmitChanges();
                WorkingUnit.CommitTransaction();

                // Identificador is read after SubmitChanges, so the caller gets the order's
                // identifier as it stands after the save.
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(ordem.Identificador) };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO ListaArvoreDeOrdensDeProducaoPacking(string sessionId)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // The reader builds the whole order tree in one call; no id or filter is taken
                // from the request.
                var resultado = new OrdensDeProducaoPackingReader().ListaArvore();

                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(resultado), IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO ListaOrdensDeProducaoPacking(string sessionId, string idPacking)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // Lists the orders of one packing house; the year and year-plus-month variants
                // below call ListaOrdens overloads with extra ToInt-converted arguments.
                var lista = new OrdensDeProducaoPackingReader().ListaOrdens(idPacking.ToInt());

                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(lista), IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO ListaOrdensDeProducaoAno(string sessionId, string idPacking, string ano)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // Both the packing id and the year arrive as text and are converted separately, so
                // a non-numeric year fails the same way as a non-numeric id.
                var lista = new OrdensDeProducaoPackingReader().ListaOrdens(idPacking.ToInt(), ano.ToInt());

                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(lista), IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO ListaOrdensDeProducaoMes(string sessionId, string idPacking, string ano, string mes)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // This is the narrowest of the three listing calls: packing house, year and month,
                // each converted from text with ToInt.
                var lista = new OrdensDeProducaoPackingReader().ListaOrdens(idPacking.ToInt(), ano.ToInt(), mes.ToInt());

                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(lista), IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO ConsultaOrdemDeProducao(string sessionId, string idOrdem)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // The order id is converted from text and passed to the reader, whose result, null
                // included, is serialized into Dados.
                var ordem = new OrdensDeProducaoPackingReader().ConsultaOrdem(idOrdem.ToInt());

                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(ordem), IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO ExcluiOrdensDeProducao(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                var repo = new Repositorio();
                // The body is a JSON array of order ids, for example [12,15].
                var listaId = JsonConvert.DeserializeObject<List<int>>(new StreamReader(inputStream).ReadToEnd());
                var listaOrdens = repo.OrdemDeProducaoPacking.ListaOrdens(listaId);

                // If any id has no stored order, the counts differ and the request fails before
                // the delete is attempted.
                if (listaOrdens.Count != listaId.Count)
                {
                    throw new Exception("Ordens de produção não encontradas!");
                }

                repo.Associa(listaOrdens);

                // All orders are deleted in one call with the whole id list, unlike the
                // embaladeira and ficha deletes, which loop id by id.
                repo.OrdemDeProducaoPacking.ExcluiOrdens(listaId);

                repo.SubmitChanges();
                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc cref="IPackingAPIService" />
        public ApiResponseDTO SalvaEntrada(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // Saving an entry writes three things in sequence, the entry, a stock movement and
                // an accounting entry, so they share one transaction.
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();
                // The body holds one entry DTO; Id zero on the next line means a new raw material
                // entry.
                var entradaDTO = JsonConvert.DeserializeObject<EntradaDeMateriaPrimaPackingDTO>(new StreamReader(inputStream).ReadToEnd());
                // A nonzero Id loads the stored entry; if none matches, the null check below fails
                // the request and the catch rolls back.
                var entrada = entradaDTO.Id == 0 ? new EntradaDeMateriaPrimaPackingBO() : repo.EntradaDeMateriaPrimaPacking.ConsultaEntrada(entradaDTO.Id);

                if (entrada == null)
                {
                    throw new Exception("Entrada de matéria prima não encontrada!");
                }

                // The entry gets this request's repository before Atualiza, so the later
                // GeraMovimentoDeEstoque and ContabilizaEntradaEmEstoque calls on it have that
                // repository set too.
                entrada.Repositorio = repo;
                entrada.Atualiza(entradaDTO);

                repo.EntradaDeMateriaPrimaPacking.SalvaEntrada(entrada);

                // The entry is submitted first so that it is stored before the stock movement is
                // generated from it on the next step.
                repo.SubmitChanges();

                var movimento = entrada.GeraMovimentoDeEstoque();

                repo.MovimentosDeEstoque.SalvaMovimento(movimento);

                repo.SubmitChanges();

                // The accounting entry is built from the movement just saved, so its values follow
                // the movement rather than the DTO directly.
                var lancamento = entrada.ContabilizaEntradaEmEstoque(movimento);

                repo.LancamentosContabeis.Salva(lancamento);

                // Each of the three stages is submitted before the next one is built; the final
                // SubmitChanges flushes the accounting entry before the commit.
                repo.SubmitChanges();

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception exc)
            {
                // The rollback undoes the entry, its movement and its accounting entry together,
                // since all three were submitted inside this transaction.
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc cref="IPackingAPIService" />
        public ApiResponseDTO ExcluiEntrada(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();
                // The body is a single JSON number, for example 42, not an object or a list.
                var id = JsonConvert.DeserializeObject<int>(new StreamReader(inputStream).ReadToEnd());
                var entrada = repo.EntradaDeMateriaPrimaPacking.ConsultaEntrada(id);

                if (entrada == null)
                {
                    throw new Exception("Entrada de matéria prima não encontrada!");
                }

                // The entry gets the repository here even though no Atualiza call follows; the
                // deletes below all go through that same repository.
                entrada.Repositorio = repo;

                // Movements are found by the origin text "Matéria prima packing" plus the entry
                // id; the delete just below uses the same text pair, so the two strings must stay
                // identical.
                var movimentos = repo.MovimentosDeEstoque.ListaMovimentos("Matéria prima packing", id);

                if (movimentos.Any())
                {
                    repo.MovimentosDeEstoque.ExcluiMovimentos("Matéria prima packing", id);
                    repo.SubmitChanges();

                    // The movements are deleted and submitted before SaldosDeEstoque.Valida
                    // receives the removed list, so the balance check sees stock without them; if
                    // the check throws, the catch rolls the whole exclusion back.
                    repo.SaldosDeEstoque.Valida(movimentos);
                }

                // The accounting entry uses a different origin text, "Entrada de matéria prima
                // packing", from the one used for stock movements.
                var lancamento = repo.LancamentosContabeis.Consulta("Entrada de matéria prima packing", id);

                if (lancamento != null)
                {
                    lancamento.Repositorio = repo;
                    // ValidaAnoAgricola runs before the delete, with the repository set on the
                    // line above; if it throws, the catch rolls back the movement deletes already
                    // submitted.
                    lancamento.ValidaAnoAgricola();

                    repo.LancamentosContabeis.Exclui(lancamento.Id);

                    // IRPF records of this accounting entry are removed only when IRPF is enabled
                    // and the entry's reference date is strictly later than the IRPF closing date;
                    // an entry dated on the closing date itself keeps its IRPF records.
                    if (repo.ParametrosDeSistema.IsIrpfAtivado && lancamento.DataReferencia > repo.ParametrosDeSistema.DataDeEncerramentoIrpf)
                    {
                        repo.LancamentosIRPF.ExcluiLancamentoDaOrigem(lancamento.Id);
                    }
                }

                // This flushes the accounting and IRPF deletes so that the entry row itself is
                // removed last, after everything derived from it.
                repo.SubmitChanges();

                repo.EntradaDeMateriaPrimaPacking.ExcluiEntrada(id);

                repo.SubmitChanges();

                // The audit record logs this deletion with the single entry id passed as one
                // value, not as a list.
                new TransacaoRealizadaService().Salva(sessionId, "ORDEM DE PRODUÇÃO PACKING", "EXCLUSÃO", id);

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception exc)
            {
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc cref="IPackingAPIService" />
        public ApiResponseDTO SalvaFichaTecnica(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                var repo = new Repositorio();
                var fichaDTO = JsonConvert.DeserializeObject<FichaTecnicaPackingDTO>(new StreamReader(inputStream).ReadToEnd());
                // Id zero builds a new technical sheet; any other Id loads the stored one, and a
                // missing record is rejected below.
                var ficha = fichaDTO.Id == 0 ? new FichaTecnicaPackingBO() : repo.FichasTecnicasPacking.ConsultaFicha(fichaDTO.Id);

                if (ficha == null)
                {
                    throw new Exception("Ficha técnica não encontrada!");
                }

                // The sheet receives this request's repository before Atualiza, following the same
                // pattern as orders and entries.
                ficha.Repositorio = repo;
                ficha.Atualiza(fichaDTO);

                repo.FichasTecnicasPacking.SalvaFicha(ficha);

                repo.SubmitChanges();
                WorkingUnit.CommitTransaction();

                // The response carries the sheet's Identificador, read after SubmitChanges.
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(ficha.Identificador) };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO ListaFichasTecnicas(string sessionId)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // Lists every technical sheet; the request carries only the session id.
                var lista = new FichaTecnicaPackingReader().ListaFichasTecnicas();

                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(lista), IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO ListaFichasTecnicasPeloProduto(string sessionId, string idProduto)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // The product id arrives as text and is converted with ToInt before the reader
                // filters the sheets by product.
                var lista = new FichaTecnicaPackingReader().ListaFichasTecnicasPeloProduto(idProduto.ToInt());

                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(lista), IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO ListaFichasTecnicasDaOrdem(string sessionId, string idOrdem)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // The order id is converted and used to list the technical sheets linked to that
                // production order.
                var lista = new FichaTecnicaPackingReader().ListaFichasTecnicasDaOrdem(idOrdem.ToInt());

                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(lista), IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }


        /// <inheritdoc />
        public ApiResponseDTO ConsultaFichaTecnica(string sessionId, string idFicha)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // The sheet id is converted from text; a null result from the reader is serialized
                // as the text null with IsSucesso true.
                var ficha = new FichaTecnicaPackingReader().ConsultaFichaTecnica(idFicha.ToInt());

                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(ficha), IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
       public ApiResponseDTO ConsultaFichaTecnicaPelaDescricao(string sessionId, string descricao)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // The description is passed to the reader as received, with no conversion.
                var ficha = new FichaTecnicaPackingReader().ConsultaFichaTecnicaPelaDescricao(descricao);

                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(ficha), IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO ExcluiFichasTecnicas(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();
                // The body is a JSON array of technical sheet ids.
                var listaId = JsonConvert.DeserializeObject<List<int>>(new StreamReader(inputStream).ReadToEnd());
                var listaFichas = repo.FichasTecnicasPacking.ListaFichas(listaId);

                // If any id has no stored sheet, the counts differ and the request fails before
                // any delete.
                if (listaFichas.Count != listaId.Count)
                {
                    throw new Exception("Fichas técnicas não encontradas!");
                }

                repo.Associa(listaFichas);

                foreach (var id in listaId)
                {
                    // A sheet is blocked from deletion when any production order uses it; ids are
                    // processed in request order, so sheets earlier in the list have already been
                    // deleted and submitted when a later one is rejected.
                    var listaOrdens = repo.OrdemDeProducaoPacking.OrdensDeFicha(id);

                    if (listaOrdens != null && listaOrdens.Count > 0)
                    {
                        throw new Exception("Não é possível excluir fichas técnicas já utilizadas em ordens de produção!");
                    }

                    // Each delete is submitted on its own pass, before the next id's usage check
                    // runs.
                    repo.FichasTecnicasPacking.ExcluiFicha(id);
                    repo.SubmitChanges();
                }

                // The audit record stores the screen label, the operation and the full id list
                // before the commit.
                new TransacaoRealizadaService().Salva(sessionId, "CADASTRO DE FICHAS TÉCNICAS", "EXCLUSÃO", listaId);

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc cref="IPackingAPIService" />
        public ApiResponseDTO SalvaPalletsDaProducao(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();
                // The body is a JSON array of pallet DTOs; new pallets and existing ones can be
                // mixed in one request.
                var listaPalletsDTO = JsonConvert.DeserializeObject<List<PalletDaProducaoPackingDTO>>(new StreamReader(inputStream).ReadToEnd());
                var reader = new PalletDaProducaoPackingReader();
                // The last pallet number is read once, from the first pallet's packing house. An
                // empty list makes First() throw, and the call returns a failed response. Every
                // new pallet in the request is numbered from that one packing house's sequence.
                var numeroDoUltimoPallet = reader.ConsultaNumeroDoUltimoPallet(listaPalletsDTO.First().IdPackingHouse);
                var listaIdentificadores = new List<IdentificadorDTO>();

                foreach (var palletDTO in listaPalletsDTO)
                {
                    // For each DTO, Id zero builds a new pallet and any other Id loads the stored
                    // one; a missing pallet fails the whole request.
                    var pallet = palletDTO.Id == 0 ? new PalletDaProducaoPackingBO() : repo.PalletDaProducaoPacking.ConsultaPalletDaProducao(palletDTO.Id);

                    if (pallet == null)
                    {
                        throw new Exception("Pallet da produção não encontrado!");
                    }

                    // Each pallet gets the repository before Atualiza, like the single-pallet save
                    // below.
                    pallet.Repositorio = repo;
                    pallet.Atualiza(palletDTO);
                    // New pallets are numbered in request order, continuing from the last stored
                    // number. For example, with last number 40 and three new pallets, they get 41,
                    // 42 and 43. Pallets whose Id is not zero keep their number.
                    if (palletDTO.Id == 0)
                    {
                        pallet.NumeroDoPallet = ++numeroDoUltimoPallet;
                    }

                    // Only the pallet header is saved here; no detailed box save, stock movement
                    // or accounting entry is made, unlike SalvaPalletDaProducao.
                    repo.PalletDaProducaoPacking.SalvaPalletDaProducaoCabecalho(pallet);

                    var identificador = pallet.Identificador;
                    // The identifier's Dados is overwritten with the pallet number as text, for
                    // example "41", so the caller learns the number given to each pallet, in
                    // request order.
                    identificador.Dados = pallet.NumeroDoPallet.ToString();

                    listaIdentificadores.Add(identificador);
                }

                // A single SubmitChanges after the loop sends all pallets to the database
                // together.
                repo.SubmitChanges();
                WorkingUnit.CommitTransaction();

                // The response lists one identifier per pallet in the same order as the request
                // array.
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(listaIdentificadores) };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc cref="IPackingAPIService" />
        public ApiResponseDTO SalvaPalletDaProducao(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();
                var palletDTO = JsonConvert.DeserializeObject<PalletDaProducaoPackingDTO>(new StreamReader(inputStream).ReadToEnd());
                // Id zero builds a new pallet; any other Id loads the stored one, and a missing
                // record fails the request through the catch, which rolls back.
                var pallet = palletDTO.Id == 0 ? new PalletDaProducaoPackingBO() : repo.PalletDaProducaoPacking.ConsultaPalletDaProducao(palletDTO.Id);

                if (pallet == null)
                {
                    throw new Exception("Pallet da produção não encontrado!");
                }

                pallet.Repositorio = repo;

                // The box ids are taken from the detailed box list of the request.
                var listaIdsCaixas = palletDTO.CaixasDetalhadas.Select(c => c.Id).ToList();
                // Stored boxes assigned to a different pallet are collected; boxes already on this
                // pallet are not. For example, request boxes 10, 11 and 12 with box 11 stored on
                // pallet 5 while this is pallet 8 give the list [11].
                var listaIdsJaUtilizadas = repo.PalletDaProducaoPacking.ListaCaixas(listaIdsCaixas).Where(c => c.IdPalletDaProducao != pallet.Id).Select(c => c.Id).ToList();

                // When boxes are already in use, the transaction is rolled back and nothing is
                // saved, yet the response still reports IsSucesso true.
                if (listaIdsJaUtilizadas.Any())
                {
                    WorkingUnit.RollbackTransaction();

                    // The conflicting box ids are joined with a comma into Dados, for example
                    // "11,14"; callers tell this case apart from a normal save, which returns
                    // pallet.Identificador, by reading Dados.
                    var identificador = new IdentificadorDTO { Dados = listaIdsJaUtilizadas.ToSeparatedString(",") };
                    return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(identificador) };
                }

                // Caixas is the number of detailed boxes and Volume is that number times the
                // technical sheet weight; 30 boxes at PesoDaFichaTecnica 8.5 give a Volume of 255.
                // Both are set before Atualiza, so any value Atualiza writes to them replaces
                // these.
                pallet.Caixas = palletDTO.CaixasDetalhadas.Count;
                pallet.Volume = palletDTO.PesoDaFichaTecnica * palletDTO.CaixasDetalhadas.Count;

                pallet.Atualiza(palletDTO);

                // The detailed save writes the pallet together with its boxes; it is submitted
                // before the stock postings are rebuilt.
                repo.PalletDaProducaoPacking.SalvaPalletDaProducaoDetalhado(pallet);
                repo.SubmitChanges();

                // The pallet's production order is loaded because the stock movements and
                // accounting entries below are built by the order from this pallet.
                var ordem = repo.OrdemDeProducaoPacking.ConsultaOrdem(pallet.IdOrdemDeProducao);
                ordem.Repositorio = repo;

                // Earlier stock movements and accounting entries with origin "Pallet de produção
                // packing" and this pallet id are removed first, so saving a pallet again replaces
                // its postings instead of adding to them.
                repo.MovimentosDeEstoque.ExcluiMovimentos("Pallet de produção packing", pallet.Id);
                repo.SubmitChanges();

                repo.LancamentosContabeis.Exclui("Pallet de produção packing", pallet.Id);
                repo.SubmitChanges();

                // The order builds the raw material issue for this pallet; the movement is saved
                // and submitted before SaldosDeEstoque.Valida checks the balance it affects.
                var movimentoSaida = ordem.BaixaEstoqueDeMateriaPrima(pallet);

                repo.MovimentosDeEstoque.SalvaMovimento(movimentoSaida);
                repo.SubmitChanges();
                repo.SaldosDeEstoque.Valida(movimentoSaida);

                // The packaging issues are built, saved and validated the same way, as a list of
                // movements.
                var movimentosEmbalagens = ordem.BaixaEstoqueDeEmbalagens(pallet);

                repo.MovimentosDeEstoque.SalvaMovimentos(movimentosEmbalagens);
                repo.SubmitChanges();
                repo.SaldosDeEstoque.Valida(movimentosEmbalagens);

                // The finished product is valued at the raw material issue plus every packaging
                // issue; for example, 500 from raw material and packaging movements of 40 and 10
                // give 550.
                var valorDoProdutoElaborado = movimentoSaida.Valor + movimentosEmbalagens.Sum(m => m.Valor);
                // The finished product entry into stock is built from the pallet and that summed
                // value.
                var movimentoEntradaPA = ordem.GeraEstoqueDeProdutoElaborado(pallet, valorDoProdutoElaborado);

                repo.MovimentosDeEstoque.SalvaMovimento(movimentoEntradaPA);
                repo.SubmitChanges();

                // The accounting entries are built from all three kinds of movement, so they are
                // created only after every movement has been saved.
                var lancamentos = ordem.ContabilizaProducao(pallet, movimentoEntradaPA, movimentoSaida, movimentosEmbalagens);

                repo.LancamentosContabeis.Salva(lancamentos);
                repo.SubmitChanges();

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(pallet.Identificador) };
            }
            catch (Exception exc)
            {
                // The rollback undoes the pallet, its boxes and every movement and accounting
                // entry already submitted in this request.
                WorkingUnit.RollbackTransaction();
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO ListaPalletsDaProducao(string sessionId, string idOrdem)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // The order id is converted and its production pallets are listed by the reader.
                var lista = new PalletDaProducaoPackingReader().ListaPalletsDaProducao(idOrdem.ToInt());

                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(lista), IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO ConsultaPalletDaProducao(string sessionId, string idPallet)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // The pallet id is converted from text; the reader's result, null included, is
                // serialized into Dados.
                var pallet = new PalletDaProducaoPackingReader().ConsultaPalletDaProducao(idPallet.ToInt());

                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(pallet), IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO GeraIdsDeNovasCaixas(string sessionId, string numeroDeIds)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // The requested count arrives as text; ids are generated through the repository,
                // not a reader, and no transaction is started around it.
                var lista = new Repositorio().PalletDaProducaoPacking.GeraIdsDeNovasCaixas(numeroDeIds.ToInt());

                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(lista), IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO RemoveCaixasDosPallets(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();
                // The body is a JSON array of pallet ids whose boxes are to be removed.
                var listaIds = JsonConvert.DeserializeObject<List<int>>(new StreamReader(inputStream).ReadToEnd());
                var listaPallets = repo.PalletDaProducaoPacking.ListaPalletsDaProducao(listaIds);

                // If any id has no stored pallet, the counts differ and the request fails before
                // any change.
                if (listaPallets.Count != listaIds.Count)
                {
                    throw new Exception("Um ou mais pallets não foram encontrados!");
                }

                repo.Associa(listaPallets);

                foreach (var pallet in listaPallets)
                {
                    // Each pallet keeps its header but has its counts set to zero and its
                    // in-memory box list cleared before the header is saved.
                    pallet.Caixas = 0;
                    pallet.Volume = 0;
                    pallet.CaixasDetalhadas.Clear();

                    repo.PalletDaProducaoPacking.SalvaPalletDaProducaoCabecalho(pallet);
                    // Stored boxes, stock movements and accounting entries are removed with the
                    // same origin text "Pallet de produção packing" used when the pallet was
                    // saved; the pallet row itself stays.
                    repo.PalletDaProducaoPacking.ExcluiCaixasDoPallet(pallet.Id);
                    repo.MovimentosDeEstoque.ExcluiMovimentos("Pallet de produção packing", pallet.Id);
                    repo.LancamentosContabeis.Exclui("Pallet de produção packing", pallet.Id);
                }

                // One SubmitChanges after the loop sends all the header saves and deletes for
                // every pallet together.
                repo.SubmitChanges();
                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO DeletaPalletsDaProducao(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();
                // Only the Id of each pallet DTO is used; the other fields of the request are
                // ignored.
                var listaPallets = JsonConvert.DeserializeObject<List<PalletDaProducaoPackingDTO>>(new StreamReader(inputStream).ReadToEnd());

                foreach (var palletDTO in listaPallets)
                {
                    var pallet = repo.PalletDaProducaoPacking.ConsultaPalletDaProducao(palletDTO.Id);

                    if (pallet == null)
                    {
                        throw new Exception("Pallet da produção não encontrado!");
                    }

                    pallet.Repositorio = repo;

                    // The boxes are deleted first, then stock movements, then accounting entries,
                    // and the pallet row last, each step submitted before the next.
                    repo.PalletDaProducaoPacking.ExcluiCaixasDoPallet(pallet.Id);
                    repo.SubmitChanges();

                    repo.MovimentosDeEstoque.ExcluiMovimentos("Pallet de produção packing", pallet.Id);
                    repo.SubmitChanges();

                    repo.LancamentosContabeis.Exclui("Pallet de produção packing", pallet.Id);
                    repo.SubmitChanges();

                    repo.PalletDaProducaoPacking.ExcluiPalletDaProducao(pallet.Id);
                    repo.SubmitChanges();
                }

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO SalvaExpedicao(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                var repo = new Repositorio();
                // The body holds one expedition DTO; Id zero builds a new expedition and any other
                // Id loads the stored one.
                var expedicaoDTO = JsonConvert.DeserializeObject<ExpedicaoPackingDTO>(new StreamReader(inputStream).ReadToEnd());
                var expedicao = expedicaoDTO.Id == 0 ? new ExpedicaoPackingBO() : repo.ExpedicaoPacking.ConsultaExpedicao(expedicaoDTO.Id);

                if (expedicao == null)
                {
                    throw new Exception("Expedição não encontrada!");
                }

                // The expedition gets this request's repository before Atualiza applies the DTO.
                expedicao.Repositorio = repo;
                expedicao.Atualiza(expedicaoDTO);

                repo.ExpedicaoPacking.SalvaExpedicao(expedicao);

                repo.SubmitChanges();
                WorkingUnit.CommitTransaction();

                // The expedition's Identificador, read after SubmitChanges, is returned to the
                // caller.
                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(expedicao.Identificador) };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO ConsultaExpedicao(string sessionId, string idExpedicao)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // The expedition id is converted from text and the reader's result is serialized
                // into Dados.
                var expedicao = new ExpedicaoPackingReader().ConsultaExpedicao(idExpedicao.ToInt());

                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(expedicao), IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }


        /// <inheritdoc />
        public ApiResponseDTO ConsultaNotaDeRemessaDeUva(string sessionId, string idExpedicao)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // The nota is looked up by the expedition id, converted from text, not by an id of
                // its own.
                var nota = new NotaDeRemessaDeUvaReader().ConsultaNota(idExpedicao.ToInt());

                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(nota), IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }


        /// <inheritdoc />
        public ApiResponseDTO SalvaConfirmacoesDeEntrega(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();
                // The body is a JSON array of delivery confirmation DTOs, processed in request
                // order.
                var confirmacaoDTOs = JsonConvert.DeserializeObject<List<ConfirmacaoDeEntregaPackingDTO>>(new StreamReader(inputStream).ReadToEnd());

                foreach (var confirmacaoDTO in confirmacaoDTOs)
                {
                    // Id zero builds a new confirmation; any other Id loads the stored one, and a
                    // missing record fails the request.
                    var confirmacao = confirmacaoDTO.Id == 0 ? new ConfirmacaoDeEntregaPackingBO() : repo.ConfirmacaoDeEntregaPacking.ConsultaConfirmacaoDeEntrega(confirmacaoDTO.Id);

                    if (confirmacao == null)
                    {
                        throw new Exception("Confirmação de entrega não encontrada!");
                    }

                    confirmacao.Repositorio = repo;
                    confirmacao.Atualiza(confirmacaoDTO);

                    repo.ConfirmacaoDeEntregaPacking.SalvaConfirmacaoDeEntrega(confirmacao);

                    // The confirmation is submitted before the pallet is updated, so the Id copied
                    // onto the pallet next is the one the save produced.
                    repo.SubmitChanges();

                    var pallet = repo.PalletDaProducaoPacking.ConsultaPalletDaProducao(confirmacao.IdPalletDaProducao);
                    // The pallet records this confirmation as its last event and takes its date
                    // and time; with two confirmations for the same pallet in one request, the
                    // later one in the list wins.
                    pallet.IdUltimoEvento = confirmacao.Id;
                    pallet.DataDaConfirmacao = confirmacao.DataEHora;
                    repo.PalletDaProducaoPacking.SalvaPalletDaProducaoCabecalho(pallet);

                    // Each pallet header change is submitted inside the loop, before the next
                    // confirmation is handled.
                    repo.SubmitChanges();
                }

                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO ListaConfirmacoesDeEntrega(string sessionId, string idOrdem)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // The order id is converted and the confirmations of that production order are
                // listed.
                var lista = new ConfirmacaoDeEntregaPackingReader().ListaConfirmacoesDeEntrega(idOrdem.ToInt());

                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(lista), IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO SalvaDescartes(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                var repo = new Repositorio();
                var descarteDTO = JsonConvert.DeserializeObject<DescarteDeMateriaPrimaPackingDTO>(new StreamReader(inputStream).ReadToEnd());
                // Id zero builds a new discard; any other Id loads the stored one, and a missing
                // record fails the request.
                var descarte = descarteDTO.Id == 0 ? new DescarteDeMateriaPrimaPackingBO() : repo.DescarteDeMateriaPrimaPacking.ConsultaDescarte(descarteDTO.Id);

                if (descarte == null)
                {
                    throw new Exception("Descarte não encontrado!");
                }

                // The discard gets this request's repository before Atualiza applies the DTO.
                descarte.Repositorio = repo;
                descarte.Atualiza(descarteDTO);

                repo.DescarteDeMateriaPrimaPacking.SalvaDescarte(descarte);

                repo.SubmitChanges();
                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(descarte.Identificador) };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc />
        public ApiResponseDTO ConsultaDescartes(string sessionId, string idOrdem)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                // The converted order id is what ConsultaDescarte receives.
                var descarte = new DescarteDeMateriaPrimaPackingReader().ConsultaDescarte(idOrdem.ToInt());

                return new ApiResponseDTO { Dados = JsonConvert.SerializeObject(descarte), IsSucesso = true };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <inheritdoc cref="IPackingAPIService" />
        public ApiResponseDTO SalvaNota(string sessionId, Stream inputStream)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repo = new Repositorio();
                var ordemDTO = JsonConvert.DeserializeObject<OrdemDeProducaoPackingDTO>(new StreamReader(inputStream).ReadToEnd());
                // The body is a whole production order DTO, but only its invoice relation and
                // confirmed pallets are saved below.
                var ordem = ordemDTO.Id == 0 ? new OrdemDeProducaoPackingBO() : repo.OrdemDeProducaoPacking.ConsultaOrdem(ordemDTO.Id);

                if (ordem == null)
                {
                    throw new Exception("Ordem de produção não encontrada!");
                }

                ordem.Repositorio = repo;
                ordem.Atualiza(ordemDTO);

                // The order's list of outgoing invoices is saved and submitted before the pallets
                // are linked to remittance invoices.
                repo.OrdemDeProducaoPacking.SalvaRelacaoNotasFiscaisDeSaida(ordem);
                repo.SubmitChanges();

                // All pallets of the order are loaded and keyed by Id; ToDictionary throws on a
                // duplicate key, which the catch turns into a failed response.
                var mapaPallets = repo.PalletDaProducaoPacking.ListaPalletsDaOrdem(ordem.Id).ToDictionary(p => p.Id);

                // Only pallets listed in PalletsConfirmados are changed; a listed pallet that does
                // not belong to this order fails the whole request.
                foreach (var palletDTO in ordemDTO.PalletsConfirmados)
                {
                    if (!mapaPallets.ContainsKey(palletDTO.Id))
                    {
                        throw new Exception("Pallet da produção não encontrado!");
                    }

                    // A pallet whose NotaFiscalDeRemessa is null gets a null
                    // IdNotaFiscalDeRemessa, which clears any earlier link.
                    mapaPallets[palletDTO.Id].IdNotaFiscalDeRemessa = palletDTO.NotaFiscalDeRemessa?.Id;
                }

                // Every pallet of the order is saved, including the ones no confirmed entry
                // touched, so they are written back with their loaded values.
                repo.PalletDaProducaoPacking.SalvaPalletsDaProducaoCabecalho(mapaPallets.Values);

                repo.SubmitChanges();
                WorkingUnit.CommitTransaction();

                return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(ordem.Identificador) };
            }
            catch (Exception exc)
            {
                return new ApiResponseDTO { IsSucesso = false, Mensagem = exc.Message };
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }
    }
}
