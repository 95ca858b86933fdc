/*
 * Exposes grain operations as session-checked service calls: classification tables, romaneios,
 * batches of incoming loads, moisture readings, storage costs, product classifications and
 * reports. Each public method validates the session, opens a working unit with WorkingUnit.Init
 * and closes it with FinalizeWork in a finally block, so every exit path closes it. Reads hand off
 * to a single reader, repository or manager. Writes also start a transaction, work through a
 * Repositorio or repository created for that call, and record an audit entry through
 * TransacaoRealizadaService before committing. They roll back and rethrow on any exception. Saving
 * a romaneio rebuilds its stock movements through the private helper at the end, which prices the
 * exit from the origin's balance and prices the entry from an estimated cost or from that exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BusinessObjects.manager;
using BusinessObjects.service;
using DataAccess.Context;
using DataAccess.Reader;
using DataAccess.Repository;
using DataTransfer.DTO;
using DataTransfer.Proxy;
using Domain.ContabilidadeGerencial;
using Domain.entity;
using Domain.Estoques;
using Domain.Graos;
using Domain.interfaces;
using Domain.IRPF;
using Domain.view;
using Infra.TypeExtension;

namespace VeldeVik.services
{
    /// <summary>
    /// Holds no fields. Each method creates its own readers, repositories and services, and runs
    /// them between WorkingUnit.Init and WorkingUnit.FinalizeWork for the given session.
    /// </summary>
    public class GraosService : IGraosService
    {
        /// <summary>
        /// Read pattern used throughout: ValidateSession runs outside the try, so if it throws, no
        /// working unit is opened and FinalizeWork is not called. Once inside the try, the finally
        /// block runs FinalizeWork whether the reader returns or throws.
        /// </summary>
        public List<TabelaDeClassificacaoDeGraosProxy> ListaTabelasDeClassificacaoProxy(string sessionId)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                // Returns the tables in proxy form. ListaTabelasDeClassificacaoDTO below asks the
                // same reader for the DTO form.
                return new TabelaDeClassificacaoDeGraosReader().ListaTabelasProxy();
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public List<TabelaDeClassificacaoDeGraosDTO> ListaTabelasDeClassificacaoDTO(string sessionId)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                return new TabelaDeClassificacaoDeGraosReader().ListaTabelasDTO();
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public TabelaDeClassificacaoDeGraosDTO ConsultaTabelaDeClassificacao(string sessionId, int idTabela)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                // No existence check is made here; the reader alone decides what an unknown
                // idTabela yields.
                return new TabelaDeClassificacaoDeGraosReader().ConsultaTabela(idTabela);
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Creates a table when tabelaDTO.Id is 0 and otherwise updates the stored one, all inside
        /// one transaction that is rolled back on failure.
        /// </summary>
        public IdentificadorDTO SalvaTabelaDeClassificacao(string sessionId, TabelaDeClassificacaoDeGraosDTO tabelaDTO)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                Repositorio repositorio = new Repositorio();

                // Id 0 starts from a new, empty BO. Any other id is loaded through the repository
                // of this call.
                TabelaDeClassificacaoDeGraosBO tabela = tabelaDTO.Id == 0 ? new TabelaDeClassificacaoDeGraosBO() :
                    repositorio.TabelasDeClassificacaoDeGraos.ConsultaTabela(tabelaDTO.Id);

                // A lookup that returns null stops the save with an exception, which the catch
                // turns into a rollback.
                if (tabela == null)
                    throw new Exception("Tabela não encontrada!");

                // The BO is given this call's Repositorio before Atualiza copies the DTO into it.
                tabela.Repositorio = repositorio;

                tabela.Atualiza(tabelaDTO);

                repositorio.TabelasDeClassificacaoDeGraos.SalvaTabela(tabela);

                // The audit entry below reads tabela.Id, so it is written only after the changes
                // have been submitted.
                repositorio.SubmitChanges();

                // The action comes from the incoming DTO's Id, not the BO's, so a new table is
                // logged as INCLUSÃO whatever tabela.Id holds by now.
                var acao = tabelaDTO.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO";

                // The audit write sits inside the try and before CommitTransaction, so a failure
                // while logging also triggers the rollback.
                new TransacaoRealizadaService().Salva(sessionId, "TABELAS DE CLASSIFICAÇÃO DE GRÃOS", acao, tabela.Id);

                WorkingUnit.CommitTransaction();

                return tabela.Identificador;
            }
            catch (Exception)
            {
                WorkingUnit.RollbackTransaction();
                // throw; rethrows the original exception with its stack trace once the rollback
                // has run. Every write method here ends this way.
                throw;
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Deletes by id alone. Nothing here checks that the table exists; that is left to
        /// ExcluiTabela.
        /// </summary>
        public void ExcluiTabelaDeClassificacao(string sessionId, int idTabela)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                Repositorio repositorio = new Repositorio();

                repositorio.TabelasDeClassificacaoDeGraos.ExcluiTabela(idTabela);

                repositorio.SubmitChanges();

                new TransacaoRealizadaService().Salva(sessionId, "TABELAS DE CLASSIFICAÇÃO DE GRÃOS", "EXCLUSÃO", idTabela);

                WorkingUnit.CommitTransaction();
            }
            catch (Exception)
            {
                WorkingUnit.RollbackTransaction();
                throw;
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Returns the Romaneio entity itself through RomaneioManager. This is the same type that
        /// SalvaRomaneio accepts.
        /// </summary>
        public Romaneio ConsultaRomaneio(string sessionId, int id)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                return new RomaneioManager().Consulta(id);
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public RomaneioDeEntradaDTO ConsultaRomaneioDeEntrada(string sessionId, int idRomaneio)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                return new RomaneioDeEntradaReader().ConsultaRomaneio(idRomaneio);
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Saves a romaneio and rebuilds its stock movements. Previous movements with origin
        /// Romaneio and this id are removed, new exit and entry movements are generated and saved,
        /// and the stock balances are validated against both sets before commit.
        /// </summary>
        public IdentificadorDTO SalvaRomaneio(string sessionId, Romaneio romaneio)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                Repositorio repositorio = new Repositorio();

                // A non-zero Id must refer to an existing romaneio. Id 0 skips the lookup and is
                // treated as a new record.
                if (romaneio.Id != 0 && repositorio.Romaneios.Consulta(romaneio.Id) == null)
                    throw new Exception("Romaneio não encontrado!");

                // Read before the save, so the action reflects the Id the caller sent.
                var acao = romaneio.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO";

                repositorio.Romaneios.SalvaRomaneio(romaneio);

                // Submitted before the movements are touched, because they are found and created
                // by Origem "Romaneio" and romaneio.Id.
                repositorio.SubmitChanges();

                // ToList captures the previous movements before the next line deletes them. A
                // deferred query enumerated later might no longer find them.
                var movimentosAnteriores = repositorio.MovimentosDeEstoque.ListaMovimentos("Romaneio", romaneio.Id).ToList();

                repositorio.MovimentosDeEstoque.ExcluiMovimentos("Romaneio", romaneio.Id);

                // The stock item drives the unit and the DeduzirDescontos rule in the helper. A
                // missing item aborts the save.
                var itemDeEstoque = repositorio.ItensDeEstoque.Consulta(romaneio.IdItemDeEstoque);

                if (itemDeEstoque == null)
                    throw new Exception("Item de estoque não encontrado!");

                // The origin balance is read only when there is an origin place. It is keyed by
                // item, the romaneio's lot (null when it has none) and DataDaSaida. Without an
                // origin, an empty SaldoDeEstoqueDTO is passed; the helper never reads it, because
                // its exit branch also requires IdLocalOrigem.
                var saldoDeEstoque = romaneio.IdLocalOrigem.HasValue ? repositorio.SaldosDeEstoque.ConsultaSaldo(romaneio.IdLocalOrigem.Value, romaneio.IdItemDeEstoque,
                    romaneio.Lote == null ? (int?)null : romaneio.Lote.Id, romaneio.DataDaSaida) : new SaldoDeEstoqueDTO();

                var movimentosDeEstoque = GeraMovimentoDeEstoqueParaSaidaDeOrigemEEntradaEmDestino(repositorio, itemDeEstoque, saldoDeEstoque, romaneio);

                repositorio.MovimentosDeEstoque.SalvaMovimentos(movimentosDeEstoque);

                repositorio.SubmitChanges();

                // Valida receives the removed movements together with the new ones, after both the
                // delete and the insert have been submitted.
                repositorio.SaldosDeEstoque.Valida(movimentosAnteriores.Concat(movimentosDeEstoque));

                new TransacaoRealizadaService().Salva(sessionId, "ROMANEIOS", acao, romaneio.Id);

                WorkingUnit.CommitTransaction();

                return romaneio.Identificador;
            }
            catch (Exception)
            {
                WorkingUnit.RollbackTransaction();
                throw;
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Imports a batch of incoming loads in one transaction. Each DTO becomes a saved
        /// RomaneioDeEntradaBO, and each load then gets one stock movement. Loads from LAVOURA get
        /// an accounting entry for that stock entry, loads with freight get a freight-payable
        /// entry, and all these entries feed the IRPF update.
        /// </summary>
        public void SalvaRomaneiosDeEntrada(string sessionId, IEnumerable<RomaneioDeEntradaDTO> romaneios)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                Repositorio repositorio = new Repositorio();

                var lancamentos = new List<LancamentoContabilBO>();

                // First throws on an empty collection, which rolls the transaction back. Only the
                // first load's IdAnoAgricola and Safra are used to create the estimated-cost pool;
                // the other loads' values are not consulted for it.
                var primeiroRomaneio = romaneios.First();

                repositorio.CustosEstimadosDeProdutosAgricolas.CriaPool(primeiroRomaneio.IdAnoAgricola, primeiroRomaneio.Safra);

                List<RomaneioDeEntradaBO> romaneiosDeEntrada = new List<RomaneioDeEntradaBO>();

                foreach (var romaneioDeEntradaDTO in romaneios)
                {
                    var romaneioDeEntradaBO = new RomaneioDeEntradaBO();

                    // Each BO receives the shared repository before Atualiza fills it from its
                    // DTO.
                    romaneioDeEntradaBO.Repositorio = repositorio;

                    romaneioDeEntradaBO.Atualiza(romaneioDeEntradaDTO);

                    repositorio.RomaneiosDeEntrada.SalvaRomaneio(romaneioDeEntradaBO);

                    romaneiosDeEntrada.Add(romaneioDeEntradaBO);
                }

                // All loads are submitted before the movement pass. The dictionary below is keyed
                // by their Id, so the Ids must be distinct by then.
                repositorio.SubmitChanges();

                var movimentosGerados = new Dictionary<int, MovimentoDeEstoqueBO>();

                foreach (var romaneioDeEntrada in romaneiosDeEntrada)
                {
                    var movimentoDeEstoqueBO = romaneioDeEntrada.GeraMovimentoDeEstoque();

                    repositorio.MovimentosDeEstoque.SalvaMovimento(movimentoDeEstoqueBO);

                    // Dictionary.Add throws ArgumentException on a repeated Id, which aborts and
                    // rolls back the whole batch.
                    movimentosGerados.Add(romaneioDeEntrada.Id, movimentoDeEstoqueBO);
                }

                // Movements are submitted before the accounting pass, which receives each load's
                // own movement object from the dictionary.
                repositorio.SubmitChanges();

                foreach (var romaneioDeEntrada in romaneiosDeEntrada)
                {
                    // Only loads whose TipoDeOrigem is exactly "LAVOURA" (a case-sensitive
                    // comparison) get a stock-entry accounting entry.
                    if (romaneioDeEntrada.TipoDeOrigem == "LAVOURA")
                    {
                        if (!movimentosGerados.ContainsKey(romaneioDeEntrada.Id))
                            throw new Exception("Movimento de estoque não encontrado!");

                        var movimentoDeEstoqueBO = movimentosGerados[romaneioDeEntrada.Id];

                        var lancamentoContabilBO = romaneioDeEntrada.ContabilizaEntradaEmEstoque(movimentoDeEstoqueBO);

                        repositorio.LancamentosContabeis.Salva(lancamentoContabilBO);

                        lancamentos.Add(lancamentoContabilBO);
                    }
                }

                foreach (var romaneioDeEntrada in romaneiosDeEntrada)
                {
                    // Freight is booked for any load, whatever its origin, when ValorLiquidoFrete
                    // is positive. A zero or negative value skips it.
                    if (romaneioDeEntrada.ValorLiquidoFrete > 0)
                    {
                        var lancamentoFreteContabilBO = romaneioDeEntrada.ContabilizaFreteAPagar();

                        repositorio.LancamentosContabeis.Salva(lancamentoFreteContabilBO);

                        lancamentos.Add(lancamentoFreteContabilBO);
                    }
                }

                repositorio.SubmitChanges();

                // The IRPF update receives every accounting entry created in this call, both stock
                // entries and freight, after they have been submitted.
                new LancamentoIRPFService(repositorio).AtualizaLancamentoIRPF(lancamentos);

                // A single audit entry lists the ids of all loads in the batch, in input order.
                new TransacaoRealizadaService().Salva(sessionId, "CARGAS DE GRÃOS", "INCLUSÃO", romaneiosDeEntrada.Select(r => r.Id).ToArray());

                WorkingUnit.CommitTransaction();
            }
            catch (Exception)
            {
                WorkingUnit.RollbackTransaction();
                throw;
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public List<string> ListaLocaisDeDestinoDosRomaneios(string sessionId)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                return new RomaneioManager().ListaLocaisDeDestino();
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public ArvoreDeCargasDTO ConsultaArvoreDeCargas(string sessionId)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                return new ArvoreDeCargasReader().Cria();
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public RomaneiosDTO ListaCargasPorAnoSafraProduto(string sessionId, int idAnoAgricola, string safra, int idCultura)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                return new RomaneiosReader().Lista(idAnoAgricola, safra, idCultura);
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Passes the caller's collection to the reader and returns that same object. Whatever the
        /// reader does to its items is what the caller receives.
        /// </summary>
        public IEnumerable<RomaneioAgrariaDTO> ConsultaIdsDeRomaneiosAgraria(string sessionId, IEnumerable<RomaneioAgrariaDTO> romaneios)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                new RomaneioDeEntradaReader().ConsultaIds(romaneios);

                return romaneios;
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public List<MotoristaDTO> ListaMotoristas(string sessionId)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                return new MotoristaReader().ListaMotoristas();
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public IEnumerable<ViewMovimentacaoDeGraos> ListaMovimentacaoDeGraos(string sessionId, int idAnoAgricola, string safra)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                return new RelatorioDeMovimentacaoDeGraosReader().MontaRelatorio(idAnoAgricola, safra);
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public List<ViewDescontoPorCarga> ListaDescontosPorCarga(string sessionId, int idCultura, int idAnoAgricola)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                return new RelatorioDescontoPorCargaReader().ConsultaRelatorio(idCultura, idAnoAgricola);
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public EvolucaoDeColheitaDTO MontaRelatorioDeEvolucaoDeColheita(string sessionId, int idAnoAgricola, string safra)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                return new RelatorioDeEvolucaoDeColheitaReader().MontaRelatorio(idAnoAgricola, safra);
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// The date range and id filters are passed through unchanged. How empty id lists are
        /// treated is up to the reader.
        /// </summary>
        public PainelDaRecepcaoDeGraosDTO MontaPainelDaRecepcaoDeGraos(string sessionId, DateTime dataInicial, DateTime dataFinal, IEnumerable<int> idsItensDeEstoque, IEnumerable<int> idsLocaisDeArmazenagem)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                return new PainelDaRecepcaoDeGraosReader().ConsultaPainel(dataInicial, dataFinal, idsItensDeEstoque, idsLocaisDeArmazenagem);
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        #region DETERMINACAO DE UMIDADE

        public List<DeterminacaoDeUmidadeDTO> ListaDeterminacoesDeUmidade(string sessionId, DateTime dataInicial, DateTime dataFinal)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                return new DeterminacaoDeUmidadeRepository().ListaDeterminacoes(dataInicial, dataFinal);
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public List<DeterminacaoDeUmidadeDTO> ListaDeterminacoesDeUmidadeSemVinculo(string sessionId, string nomeDoProduto)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                return new DeterminacaoDeUmidadeRepository().ListaDeterminacoesSemVinculo(nomeDoProduto);
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public DeterminacaoDeUmidadeDTO ConsultaDeterminacaoDeUmidade(string sessionId, int idDeterminacao)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                return new DeterminacaoDeUmidadeRepository().ConsultaDeterminacao(idDeterminacao);
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Saves one moisture reading without a Repositorio or SubmitChanges step. The action is
        /// read before the save. The returned identificador is built from determinacao.Id and
        /// TimeStamp as they stand after SalvaDeterminacao.
        /// </summary>
        public IdentificadorDTO SalvaDeterminacaoDeUmidade(string sessionId, DeterminacaoDeUmidadeDTO determinacao)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var acao = determinacao.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO";

                new DeterminacaoDeUmidadeRepository().SalvaDeterminacao(determinacao);

                new TransacaoRealizadaService().Salva(sessionId, "DETERMINAÇÕES DE UMIDADE", acao, determinacao.Id);

                WorkingUnit.CommitTransaction();

                return new IdentificadorDTO(determinacao.Id, determinacao.TimeStamp);
            }
            catch (Exception)
            {
                WorkingUnit.RollbackTransaction();
                throw;
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public IEnumerable<DeterminacaoDeUmidadeDTO> SalvaDeterminacoesDeUmidade(string sessionId, IEnumerable<DeterminacaoDeUmidadeDTO> determinacoes)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                new DeterminacaoDeUmidadeRepository().SalvaDeterminacoes(determinacoes);

                // After the save, only readings whose Id is positive are logged and returned. Any
                // still at 0 or below are left out of both.
                var listaDeterminacoes = determinacoes.Where(d => d.Id > 0).ToList();

                // With no positive ids, no audit entry is written, but the transaction still
                // commits and an empty list is returned.
                if (listaDeterminacoes.Any())
                    new TransacaoRealizadaService().Salva(sessionId, "DETERMINAÇÕES DE UMIDADE", "IMPORTAÇÃO DE ARQUIVO",
                        listaDeterminacoes.Select(d => d.Id).ToArray());

                WorkingUnit.CommitTransaction();

                return listaDeterminacoes;
            }
            catch (Exception)
            {
                WorkingUnit.RollbackTransaction();
                throw;
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public void ExcluiDeterminacaodeUmidade(string sessionId, int idDeterminacao)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                // The delete goes straight through the moisture repository, and the audit entry
                // records the id as given.
                new DeterminacaoDeUmidadeRepository().ExcluiDeterminacao(idDeterminacao);

                new TransacaoRealizadaService().Salva(sessionId, "DETERMINAÇÕES DE UMIDADE", "EXCLUSÃO", idDeterminacao);

                WorkingUnit.CommitTransaction();
            }
            catch (Exception)
            {
                WorkingUnit.RollbackTransaction();
                throw;
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        #endregion DETERMINACAO DE UMIDADE

        public CustosDeArmazenagemTree CarregaArvoreDeCustosDeArmazenagem(string sessionId)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                var reader = new CustosDeArmazenagemTreeReader();

                // Read-only: the storage-cost tree comes entirely from the reader.
                return reader.CarregaArvore();
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Delegates the work to CustoDeArmazenagemService with a new Repositorio, then logs the
        /// ids under the action CÁLCULO.
        /// </summary>
        public void ZeraQuebrasTecnicas(string sessionId, IEnumerable<int> idsCustos)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var service = new CustoDeArmazenagemService(new Repositorio());

                service.ZeraQuebrasTecnicas(idsCustos);

                new TransacaoRealizadaService().Salva(sessionId, "CUSTOS DE ARMAZENAGEM", "CÁLCULO", idsCustos);

                WorkingUnit.CommitTransaction();
            }
            catch (Exception)
            {
                WorkingUnit.RollbackTransaction();
                throw;
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Removes the storage cost records themselves, unlike ExcluiQuebrasTecnicas, which keeps
        /// them.
        /// </summary>
        public void ExcluiCustosDeArmazenagem(string sessionId, IEnumerable<int> idsCustos)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repositorio = new Repositorio();

                repositorio.CustosDeArmazenagem.ExcluiCustos(idsCustos);

                repositorio.SubmitChanges();

                new TransacaoRealizadaService().Salva(sessionId, "CUSTOS DE ARMAZENAGEM", "EXCLUSÃO", idsCustos);

                WorkingUnit.CommitTransaction();
            }
            catch (Exception)
            {
                WorkingUnit.RollbackTransaction();
                throw;
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Removes only what was generated from the given costs' technical losses: the stock
        /// movements and accounting entries whose origin is "Custo quebra técnica" and whose origin
        /// id is in idsCustos. The cost rows themselves stay.
        /// </summary>
        public void ExcluiQuebrasTecnicas(string sessionId, IEnumerable<int> idsCustos)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repositorio = new Repositorio();

                repositorio.MovimentosDeEstoque.ExcluiMovimentos("Custo quebra técnica", idsCustos);

                repositorio.LancamentosContabeis.Exclui("Custo quebra técnica", idsCustos);

                repositorio.SubmitChanges();

                new TransacaoRealizadaService().Salva(sessionId, "CUSTOS DE ARMAZENAGEM", "EXCLUSÃO DE QUEBRAS TÉCNICAS", idsCustos);

                WorkingUnit.CommitTransaction();
            }
            catch (Exception)
            {
                WorkingUnit.RollbackTransaction();
                throw;
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public ClassificacoesDeProdutosDTO ListaClassificacoesDeProdutosSemVinculo(string sessionId, int idCultura)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                return new ClassificacoesDeProdutosReader().ListaClassificacoesSemVinculo(idCultura);
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Same reader as the method above, but this variant asks for expedition classifications
        /// not yet linked, for the given crop.
        /// </summary>
        public ClassificacoesDeProdutosDTO ListaClassificacoesDeExpedicaoDeProdutosSemVinculo(string sessionId, int idCultura)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                return new ClassificacoesDeProdutosReader().ListaClassificacoesDeExpedicaoSemVinculo(idCultura);
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public ClassificacaoDeProdutoDTO ConsultaClassificacaoDeProduto(string sessionId, int idClassificacao)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                return new ClassificacaoDeProdutoReader().Consulta(idClassificacao);
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Several classifications are deleted in one submit. The audit entry logs all of their ids
        /// together.
        /// </summary>
        public void ExcluiClassificacoesDeProdutos(string sessionId, IEnumerable<int> idsClassificacoes)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);
                WorkingUnit.StartTransaction();

                var repositorio = new Repositorio();

                repositorio.ClassificacoesDeProdutos.Exclui(idsClassificacoes);

                repositorio.SubmitChanges();

                new TransacaoRealizadaService().Salva(sessionId, "CLASSIFICAÇÕES DE PRODUTOS", "EXCLUSÃO", idsClassificacoes);

                WorkingUnit.CommitTransaction();
            }
            catch (Exception)
            {
                WorkingUnit.RollbackTransaction();
                throw;
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public ProducaoPorTipoDTO ConsultaProducaoPorTipo(string sessionId, FiltroDeProducaoPorTipoDTO filtro)
        {
            SessionController.ValidateSession(sessionId);

            try
            {
                WorkingUnit.Init(sessionId);

                return new ProducaoPorTipoReader().Consulta(filtro);
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>
        /// Builds up to two movements for a romaneio. An exit is added at the origin when there is
        /// an origin place and a positive PesoLiquidoFinalOrigem. An entry is added at the
        /// destination when there is a destination place and a positive PesoLiquidoFinalDestino.
        /// With neither, the list is empty and SalvaRomaneio only deletes the old movements.
        /// </summary>
        private static List<MovimentoDeEstoqueBO> GeraMovimentoDeEstoqueParaSaidaDeOrigemEEntradaEmDestino(
            IRepositorio repositorio, ItemDeEstoqueBO itemDeEstoque, SaldoDeEstoqueDTO saldoDeEstoque, Romaneio romaneio)
        {
            var movimentosDeEstoque = new List<MovimentoDeEstoqueBO>();

            if (romaneio.IdLocalOrigem.HasValue && romaneio.PesoLiquidoFinalOrigem > 0)
            {
                // Items with DeduzirDescontos move the weight after discounts
                // (PesoLiquidoFinalOrigem); other items move PesoLiquidoOrigem. The description
                // text always shows the final weight.
                var totalSaidaEmKg = itemDeEstoque.DeduzirDescontos ? romaneio.PesoLiquidoFinalOrigem : romaneio.PesoLiquidoOrigem;

                // Shipping the whole balance takes its exact Valor, leaving no rounding remainder:
                // with a balance of 30,000 kg worth 24,370.55, an exit of 30,000 kg costs
                // 24,370.55. A partial exit is priced at the average cost: 30,000 kg at 0.8123 out
                // of 100,000 kg gives 24,369.00.
                var custoDaSaida = totalSaidaEmKg == saldoDeEstoque.Quantidade ? saldoDeEstoque.Valor : Math.Round(totalSaidaEmKg * saldoDeEstoque.CustoMedio, 2);

                // Unit cost is rounded to 4 places, so 24,370.55 / 30,000 = 0.81235 gives 0.8124.
                // A zero weight, possible when PesoLiquidoOrigem is 0 for an item without
                // DeduzirDescontos, gives 0 instead of dividing.
                var custoMedioDaSaida = totalSaidaEmKg > 0 ? Math.Round(custoDaSaida / totalSaidaEmKg, 4) : 0;

                // The exit is linked back through Origem "Romaneio" and IdOrigem romaneio.Id,
                // which is how the next save of this romaneio finds and deletes it. The reference
                // date drops the time of DataDaSaida, and the description is passed through
                // Truncate(150).
                var movimentoDeSaida = new MovimentoDeEstoqueBO
                {
                    IdItem = romaneio.IdItemDeEstoque,
                    IdLocal = romaneio.IdLocalOrigem.Value,
                    IdUsuario = romaneio.IdUsuario,
                    DataEHora = romaneio.DataEHora,
                    Natureza = "SAIDA",
                    NumeroDocumento = "NF " + romaneio.NumeroNotaFiscalOrigem,
                    DataReferencia = romaneio.DataDaSaida.Date,
                    Quantidade = totalSaidaEmKg,
                    NumeroDeVolumes = 1,
                    IdLote = romaneio.Lote == null ? (Nullable<int>)null : romaneio.Lote.Id,
                    Origem = "Romaneio",
                    IdOrigem = romaneio.Id,
                    IdUnidadeDeVolume = itemDeEstoque.IdUnidade,
                    IdUnidadeDeMedida = itemDeEstoque.IdUnidade,
                    Valor = custoDaSaida,
                    CustoMedio = custoMedioDaSaida,
                    Historico = string.Format("EMBARQUE DE {0} Kg DE {1} DE {2} PARA {3} {4} (CUSTO R$ {5:#,##0.00##}/Kg)", romaneio.PesoLiquidoFinalOrigem, 
                        romaneio.NomeDoItemDeEstoque, romaneio.CaptionDoLocalDeOrigem, romaneio.NomeDoCliente, romaneio.NomeDoLocalDeDestino, 
                        custoMedioDaSaida).Truncate(150),
                    Multiplo = 1
                };

                movimentosDeEstoque.Add(movimentoDeSaida);
            }

            if (romaneio.IdLocalDestino.HasValue && romaneio.PesoLiquidoFinalDestino > 0)
            {
                // The estimated cost is looked up by item, agricultural year and safra for every
                // destination entry. A missing or zero unit cost aborts the save, even for
                // transfers whose value comes from the exit.
                var custoEstimado = repositorio.CustosEstimadosDeProdutosAgricolas.ConsultaCusto(
                    romaneio.IdItemDeEstoque, romaneio.IdAnoAgricola, romaneio.Safra);

                if ((custoEstimado == null) || (custoEstimado.CustoUnitario == 0))
                    throw new Exception("Custo estimado do produto não cadastrado!");

                custoEstimado.Repositorio = repositorio;

                // The same DeduzirDescontos rule as the exit, applied to the destination weights.
                var totalEntradaEmKg = itemDeEstoque.DeduzirDescontos ? romaneio.PesoLiquidoFinalDestino : romaneio.PesoLiquidoDestino;

                // From LAVOURA, the entry is priced at the estimated cost, e.g. 28,000 kg × 0.95 =
                // 26,600.00. From any other origin it takes the Valor of the first movement in the
                // list, which is the exit built above, so the same amount leaves and enters. If no
                // exit was built, First throws and the save rolls back.
                var custoDaEntrada = romaneio.TipoDeOrigem == "LAVOURA" ? Math.Round(totalEntradaEmKg * custoEstimado.CustoUnitario, 2) : movimentosDeEstoque.First().Valor;

                // For a transfer, the unit cost reflects the destination weight: 24,369.00 /
                // 29,500 kg = 0.82607, which rounds to 0.8261.
                var custoMedioDaEntrada = totalEntradaEmKg > 0 ? Math.Round(custoDaEntrada / totalEntradaEmKg, 4) : 0;

                // The document number falls back to "Romaneio {id}" when there is no destination
                // invoice number. The reference date keeps only the day part of DataDaEntrada, and
                // the entry carries the same Origem and IdOrigem as the exit.
                var movimentoDeEntrada = new MovimentoDeEstoqueBO
                {
                    IdItem = romaneio.IdItemDeEstoque,
                    IdLocal = romaneio.IdLocalDestino.Value,
                    IdUsuario = romaneio.IdUsuario,
                    DataEHora = romaneio.DataEHora,
                    Natureza = "ENTRADA",
                    NumeroDocumento = !string.IsNullOrEmpty(romaneio.NumeroNotaFiscalDestino) ? "NF " + romaneio.NumeroNotaFiscalDestino : string.Format("Romaneio {0}", romaneio.Id),
                    DataReferencia = new DateTime(romaneio.DataDaEntrada.Year, romaneio.DataDaEntrada.Month, romaneio.DataDaEntrada.Day),
                    Quantidade = totalEntradaEmKg,
                    NumeroDeVolumes = 1,
                    IdLote = romaneio.Lote == null ? (Nullable<int>)null : romaneio.Lote.Id,
                    Origem = "Romaneio",
                    IdOrigem = romaneio.Id,
                    IdUnidadeDeVolume = itemDeEstoque.IdUnidade,
                    IdUnidadeDeMedida = itemDeEstoque.IdUnidade,
                    Valor = custoDaEntrada,
                    CustoMedio = custoMedioDaEntrada,
                    Historico = string.Format("RECEPÇÃO DE {0} Kg DE {1} DE {2} PARA {3} {4} (CUSTO R$ {5:#,##0.00##}/Kg)", romaneio.PesoLiquidoFinalDestino,
                        romaneio.NomeDoItemDeEstoque, romaneio.CaptionDoLocalDeOrigem, romaneio.NomeDoCliente, romaneio.NomeDoLocalDeDestino, 
                        custoMedioDaEntrada).Truncate(150),
                };

                movimentosDeEstoque.Add(movimentoDeEntrada);
            }

            // Exit first, then entry. The entry's transfer pricing depends on this order.
            return movimentosDeEstoque;
        }
    }
}
