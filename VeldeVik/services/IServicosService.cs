/*
 * Declares two message-based WCF service contracts for the services and billing area, with no HTTP
 * templates. Their parameters and results therefore travel as data-contract-serialized objects.
 * Every operation takes sessionId as its first argument, and the contract passes it along without
 * interpreting it. The first interface covers service invoices, RPS batches, services, debit-note
 * descriptions, contracts, exports and municipal tax regimes. The second covers debit notes,
 * service sheets, obligations with their schedules and notifications, billables, receipts and
 * reimbursable expenses. Void operations are still request-reply, so a caller waits for completion
 * and receives any fault.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Constants.VO;
using DataTransfer.DTO;
using DataTransfer.Proxy;
using Domain.entity;
using Infra.Type;

namespace VeldeVik.services
{
    /// <summary>
    /// The message types mix DTOs, proxies and domain entities such as Servico and
    /// RegimeTributacaoMunicipal, so changing the serialized members of those classes changes what
    /// existing clients send and receive.
    /// </summary>
    [ServiceContract]
    public interface IServicosService
    {
       /// <summary>
       /// Operation names become the message action, so renaming one breaks clients generated from
       /// the earlier metadata even when the signature stays the same.
       /// </summary>
       [OperationContract]
       List<ResumoDeNotasFiscaisDeServicosDTO> ListaResumoDeNotasFiscaisDeServicos(string sessionId);

       /// <summary>
       /// The id array is serialized as a list; an empty array is a valid message, and what it
       /// yields is decided by the implementation.
       /// </summary>
       [OperationContract]
       List<NotaFiscalDeServicosDTO> ListaNotasIdentificadas(string sessionId, int[] idsNotas);

       /// <summary>
       /// IEnumerable parameters are serialized as plain collections, so the service receives an
       /// already materialized sequence rather than a lazily evaluated one.
       /// </summary>
       [OperationContract]
       void IncluiRPSs(string sessionId, IEnumerable<NotaFiscalDeServicosDTO> notas);       

       /// <summary>
       /// dataDeReferencia is nullable, so a call may send no date, and the effect of a null is
       /// decided by the implementation.
       /// </summary>
       [OperationContract]
       void AlteraDataDeReferenciaDeNotaFiscalDeServicos(string sessionId, IEnumerable<int> idsNotas, DateTime? dataDeReferencia);

       [OperationContract]
       void FaturaNotaFiscalDeServicos(string sessionId, IEnumerable<int> idsNotasFiscais);

       [OperationContract]
       void RegistraEnvioDeLoteDeRPS(string sessionId, LoteDeRPSDTO loteDTO);

       /// <summary>
       /// Both period bounds are non-nullable and must always be sent, while whether they are
       /// inclusive is not fixed by the contract.
       /// </summary>
       [OperationContract]
       List<LoteDeRPSDTO> ListaLotesDeRPSDoPeriodo(string sessionId, DateTime dataInicial, DateTime dataFinal);

       [OperationContract]
       LoteDeRPSDTO ConsultaLoteDeRPS(string sessionId, int idLote);

       [OperationContract]
       LoteDeRPSDTO AtualizaLoteDeRPS(string sessionId, LoteDeRPSDTO loteDTO);

       /// <summary>
       /// idCliente is nullable, so the caller can send the request without a client.
       /// </summary>
       [OperationContract]
       List<ServicoAFaturarDTO> ListaServicosAFaturar(string sessionId, int? idCliente);

       [OperationContract]
       List<Servico> ListaServicos(string sessionId);

       [OperationContract]
       Servico ConsultaServico(string sessionId, int idServico);

       /// <summary>
       /// Returns a Servico rather than void, so the reply carries the server's version of the
       /// entity after saving.
       /// </summary>
       [OperationContract]
       Servico SalvaServico(string sessionId, Servico servico);

       /// <summary>
       /// Takes the whole entity rather than its id, so the full object is serialized in the
       /// request.
       /// </summary>
       [OperationContract]
       void ExcluiServico(string sessionId, Servico servico);

       [OperationContract]
       List<DescricaoParaNotaDeDebito> ListaDescricoesParaNotasDeDebito(string sessionId);

       [OperationContract]
       DescricaoParaNotaDeDebito ConsultaDescricaoParaNotaDeDebito(string sessionId, int idTipoDeDespesa);

       [OperationContract]
       DescricaoParaNotaDeDebito SalvaDescricaoParaNotaDeDebito(string sessionId, DescricaoParaNotaDeDebito tipoDeDespesa);

       [OperationContract]
       void ExcluiDescricaoParaNotaDeDebito(string sessionId, DescricaoParaNotaDeDebito tipoDeDespesa);

       [OperationContract]
       List<ContratoDeServicosProxy> ListaContratosAtivos(string sessionId);

       [OperationContract]
       List<FaturamentoPorContratoDTO> ListaFaturamentoPorContrato(string sessionId, DateTime dataInicial, DateTime dataFinal);

       /// <summary>
       /// The result is a class nested in ContratoDeServicosDTO, so the serialized shapes of both
       /// types belong to this contract.
       /// </summary>
       [OperationContract]
       List<ContratoDeServicosDTO.ItemDTO> ListaItensDeContratosComRemuneracaoVariavel(string sessionId, int idCliente);

       [OperationContract]
       List<string> ListaIndicesDeReajustesDeContratos(string sessionId);

       [OperationContract]
       List<string> ListaSituacoesDeProjetos(string sessionId);

       /// <summary>
       /// Takes and returns the same type, so the reply carries the export as it stands after the
       /// operation.
       /// </summary>
       [OperationContract]
       ExportacaoDeNotasFiscaisDeServicos ExportaNotasFiscaisDeServicos(string sessionId, ExportacaoDeNotasFiscaisDeServicos exportacao);

       [OperationContract]
       IEnumerable<ExportacaoDeNotasFiscaisDeServicos> ListaExportacoesDeNotasFiscaisDeServicos(string sessionId, int idEmpresa);

       [OperationContract]
       ExportacaoDeNotasFiscaisDeServicos SalvaExportacaoDeNotasFiscaisDeServicos(string sessionId, ExportacaoDeNotasFiscaisDeServicos exportacao);

       /// <summary>
       /// Accepts several exports in one call, unlike the single-entity delete operations above it.
       /// </summary>
       [OperationContract]
       void ExcluiExportacaoDeNotasFiscaisDeServicos(string sessionId, List<ExportacaoDeNotasFiscaisDeServicos> exportacoes);

       [OperationContract]
       List<RegimeTributacaoMunicipal> ListaRegimesDeTributacaoMunicipal(string sessionId);

       [OperationContract]
       RegimeTributacaoMunicipal ConsultaRegimeTributacaoMunicipal(string sessionId, int idRegimeTributacaoMunicipal);
    }

    /// <summary>
    /// A separate contract, so it can be exposed on its own endpoint, and clients use a separate
    /// proxy for it.
    /// </summary>
    [ServiceContract]
    public interface IServicosService2
    {
       [OperationContract]
       List<ResumoDeNotasDeDebitosDTO> ListaResumoDeNotasDeDebitos(string sessionId);

       [OperationContract]
       List<NotaDeDebitoProxy> ListaNotasDeDebitoDaEmpresaNoMes(string sessionId, int idEmpresa, int ano, int mes);

       [OperationContract]
       List<NotaDeDebitoProxy> ListaNotasDeDebitoAFaturar(string sessionId, int idEmpresa);

       [OperationContract]
       List<NotaDeDebitoDTO> ListaNotasDeDebitoVinculadasAFaturas(string sessionId, List<int> idsFaturas);

       [OperationContract]
       List<NotaDeDebitoProxy> ListaNotasDeDebitoNaoFaturadas(string sessionId, int idEmpresa, int idCliente);

       [OperationContract]
       NotaDeDebitoDTO ConsultaNotaDeDebito(string sessionId, int idNota);

       [OperationContract]
       NotaDeDebitoDTO.Item ConsultaItemDeNotaDeDebito(string sessionId, int idItem);

       /// <summary>
       /// Returns IdentificadorDTO rather than the saved NotaDeDebitoDTO, so callers that need the
       /// full note must query it again.
       /// </summary>
       [OperationContract]
       IdentificadorDTO SalvaNotaDeDebito(string sessionId, NotaDeDebitoDTO notaDTO);

       [OperationContract]
       IdentificadorDTO SalvaItemDeNotaDeDebito(string sessionId, NotaDeDebitoDTO.Item itemDTO);

       [OperationContract]
       void ExcluiNotaDeDebito(string sessionId, int idNota);

       /// <summary>
       /// Items are addressed by IntegersPair values, so each identifier is two integers rather
       /// than one id.
       /// </summary>
       [OperationContract]
       void ExcluiItensDeNotasDeDebito(string sessionId, List<IntegersPair> identificadores);

       [OperationContract]
       List<string> ListaDescricoesDeNotasDeDebitos(string sessionId);

       [OperationContract]
       List<string> ListaNomesDeContatosDeNotasDeDebitos(string sessionId, int idCliente);


       [OperationContract]
       List<ResumoDeFolhaDeServicosDTO> ListaResumoDeFolhaDeServicos(string sessionId);

       [OperationContract]
       List<FolhaDeServicos> ListaFolhaDeServicosDaEmpresaNoMes(string sessionId, int idEmpresa, int ano, int mes);

       [OperationContract]
       FolhaDeServicos ConsultaFolhaDeServicos(string sessionId, int idFolha);

       [OperationContract]
       FolhaDeServicos SalvaFolhaDeServicos(string sessionId, FolhaDeServicos folha);

       [OperationContract]
       void ExcluiFolhaDeServicos(string sessionId, FolhaDeServicos folha);

       [OperationContract]
       List<string> ListaProfissionais(string sessionId);

       /// <summary>
       /// Authorizing and withdrawing authorization are separate operations keyed only by the sheet
       /// id.
       /// </summary>
       [OperationContract]
       void AutorizaFaturamentoDeFolhaDeServicos(string sessionId, int idFolha);

       [OperationContract]
       void DesautorizaFaturamentoDeFolhaDeServicos(string sessionId, int idFolha);


       [OperationContract]
       List<Obrigacao> ListaObrigacoes(string sessionId);

       [OperationContract]
       ObrigacoesDTO ListaObrigacoesDTO(string sessionId);

       [OperationContract]
       List<string> ListaTiposDeObrigacoes(string sessionId);

       [OperationContract]
       Obrigacao ConsultaObrigacao(string sessionId, int idObrigacao);

       [OperationContract]
       Obrigacao SalvaObrigacao(string sessionId, Obrigacao obrigacao);

       [OperationContract]
       void ExcluiObrigacao(string sessionId, int idObrigacao);

       [OperationContract]
       AtribuicoesDeObrigacoesDTO ListaAtribuicoesDeObrigacoesRecorrentes(string sessionId);

       /// <summary>
       /// idUsuario is nullable, so the list of ids can be sent without a user.
       /// </summary>
       [OperationContract]
       void SalvaAtribuicoes(string sessionId, List<int> idsClienteObrigacoes, int? idUsuario);


       /// <summary>
       /// The date range bounds are required, while the user id may be null.
       /// </summary>
       [OperationContract]
       List<ObrigacaoAgendadaProxy> ListaObrigacoesAgendadas(string sessionId, DateTime dataInicial, DateTime dataFinal, int? idUsuario);

       [OperationContract]
       List<ResumoDeObrigacoesAgendadasDTO> ListaResumosDeObrigacoesAgendadas(string sessionId);

       [OperationContract]
       ObrigacaoAgendadaDTO ConsultaObrigacaoAgendada(string sessionId, int idObrigacaoAgendada);

       [OperationContract]
       IdentificadorDTO SalvaObrigacaoAgendada(string sessionId, ObrigacaoAgendadaDTO obrigacaoAgendada);

       [OperationContract]
       void ExcluiObrigacoesAgendadas(string sessionId, List<int> idsObrigacoesAgendadas);

       /// <summary>
       /// Takes a period and a list of client ids together, so scheduling for several clients is a
       /// single request-reply exchange.
       /// </summary>
       [OperationContract]
       void CriaObrigacoesAgendadas(string sessionId, DateTime dataInicial, DateTime dataFinal, List<int> idsClientes);


       [OperationContract]
       List<NotificacaoDeObrigacaoDTO> ListaNotificacoesDeObrigacoes(string sessionId, DateTime dataInicial, DateTime dataFinal);

       [OperationContract]
       List<LogNotificacao> ListaLogsDeNotificacao(string sessionId);

       /// <summary>
       /// tipo is passed as a free string, and the contract does not constrain which values are
       /// accepted.
       /// </summary>
       [OperationContract]
       ParametrosDeNotificacaoDeObrigacoesDTO ConsultaParametrosDeNotificacaoDeObrigacoes(string sessionId, string tipo);

       [OperationContract]
       void SalvaParametrosDeNotificacaoDeObrigacoes(string sessionId, ParametrosDeNotificacaoDeObrigacoesDTO parametros);


       [OperationContract]
       ObservacoesDeFaturavelDTO ConsultaObservacoesDeFaturavel(string sessionId, int idFaturavel);

       /// <summary>
       /// Returns a byte array rather than a DTO, and the contract does not define what the bytes
       /// contain.
       /// </summary>
       [OperationContract]
       byte[] SalvaObservacoesDeFaturavel(string sessionId, ObservacoesDeFaturavelDTO observacoes);

       [OperationContract]
       List<FaturavelDTO> ListaFaturaveisIdentificados(string sessionId, IEnumerable<int> idsFaturaveis);

       [OperationContract]
       void ExcluiFaturaveis(string sessionId, List<int> ids);

       [OperationContract]
       void CompensaFaturavel(string sessionId, int idFaturavel);

       /// <summary>
       /// Each of the three Altera operations takes one DTO describing the change and returns a
       /// list of IdentificadorDTO rather than a single one.
       /// </summary>
       [OperationContract]
       List<IdentificadorDTO> AlteraSituacaoDeFaturaveis(string sessionId, AlteracaoDeSituacaoDTO alteracao);

       [OperationContract]
       List<IdentificadorDTO> AlteraSacadoDeFaturaveis(string sessionId, AlteracaoDeSacadoDTO alteracao);

       [OperationContract]
       List<IdentificadorDTO> AlteraDataDeVencimentoDeFaturaveis(string sessionId, AlteracaoDeVencimentoDeFaturavelDTO alteracao);

       [OperationContract]
       byte[] AlteraValoresDeFaturavel(string sessionId, ValoresDeFaturavelDTO valores);


       [OperationContract]
       VerificacaoDeFaturavelDTO VerificaFaturavel(string sessionId, int idFaturavel);

       [OperationContract]
       List<GenericoVO> ListaClientesRelacionadosAFaturaveis(string sessionId);


       /// <summary>
       /// Segmenting returns a list from one DTO, while consolidating takes a list of identifiers
       /// and returns one FaturavelDTO, so the two have mirrored shapes.
       /// </summary>
       [OperationContract]
       List<FaturavelDTO> SegmentaFaturavel(string sessionId, SegmentosDeFaturavelDTO segmentos);

       [OperationContract]
       FaturavelDTO ConsolidaFaturaveis(string sessionId, List<IdentificadorDTO> identificadores);

       [OperationContract]
       byte[] AjustaValorDeFaturavel(string sessionId, AjusteDeValorDeFaturavelDTO ajuste);

       
       /// <summary>
       /// The filter type is nested inside the result type, so the request and the reply depend on
       /// the same DTO class.
       /// </summary>
       [OperationContract]
       BalancoDeFaturamentoAntecipadoDTO ConsultaBalancoDeFaturamentoAntecipado(string sessionId, BalancoDeFaturamentoAntecipadoDTO.Filtro filtro);


       [OperationContract]
       List<ResumoDeRecibosDeServicosDTO> ListaResumoDeRecibosDeServicos(string sessionId);

       [OperationContract]
       List<ReciboDeServicosProxy> ListaRecibosDeServicosDaEmpresaNoMes(string sessionId, int idEmpresa, int ano, int mes);

       [OperationContract]
       ReciboDeServicosDTO ConsultaReciboDeServicos(string sessionId, int idRecibo);

       [OperationContract]
       IdentificadorDTO SalvaReciboDeServicos(string sessionId, ReciboDeServicosDTO reciboDTO);

       [OperationContract]
       void ExcluiReciboDeServicos(string sessionId, int idRecibo);

       [OperationContract]
       List<ReciboDeServicosDTO> ListaRecibosDeServicosVinculadosAFaturas(string sessionId, List<int> idsFaturas);

       [OperationContract]
       void GeraRecibosAPartirDeFaturaveis(string sessionId, IEnumerable<int> idsFaturaveis);


       /// <summary>
       /// All four dates are nullable, so each bound of either range can be sent as null
       /// independently of the others.
       /// </summary>
       [OperationContract]
       List<ServicoFaturadoDTO> ListaServicosFaturados(string sessionId,
                                                       DateTime? dataInicialDeFaturamento, DateTime? dataFinalDeFaturamento,
                                                       DateTime? dataInicialDeVencimento, DateTime? dataFinalDeVencimento);


       [OperationContract]
       RequisitosParaFaturamentoDTO ConsultaRequisitosParaFaturamento(string sessionId, int idCliente);

       [OperationContract]
       void SalvaRequisitosParaFaturamento(string sessionId, RequisitosParaFaturamentoDTO requisitos);


       [OperationContract]
       HierarquiaDeDespesasAReembolsarDTO ConsultaHierarquiaDeDespesasAReembolsar(string sessionId);

       [OperationContract]
       DespesasAReembolsarDTO ListaDespesasAReembolsar(string sessionId, int idEmpresa, int idCliente);

       /// <summary>
       /// Takes source note ids, item ids and one destination id as separate collections; the
       /// contract does not pair each item with its source note, so that matching is left to the
       /// implementation.
       /// </summary>
       [OperationContract]
       void MoveDespesasEntreNotasDeDebito(string sessionId, IEnumerable<int> idsNotasOrigem, IEnumerable<int> idsItensDeNotasDeDebito, int idNotaDestino);
    }

}
