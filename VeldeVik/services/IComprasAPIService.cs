/*
 * Defines the HTTP/JSON contract of a purchasing service hosted through WCF web programming. Each
 * operation pairs one HTTP verb and UriTemplate with a method that returns an ApiResponseDTO,
 * serialized as JSON. Every route carries the session identifier as its first path variable, and
 * every method takes it as its first argument. GET operations receive their other inputs as string
 * path segments. Each POST operation receives its request body as a Stream that the implementing
 * class must read and deserialize itself. The interface holds no state of its own.
 */
using System.IO;
using DataTransfer.DTO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace VeldeVik.services
{
    /// <summary>
    /// WCF builds one dispatch table from all templates of this contract. Literal segments take
    /// precedence over variables when a request is matched. Two templates with the same verb and
    /// the same shape make the host fail when the service opens. A shape is the same when every
    /// literal sits in the same position and the segment count matches. A new route must therefore
    /// differ from existing ones in a literal segment or in the number of segments.
    /// </summary>
    [ServiceContract]
    public interface IComprasAPIService
    {
        //- ORDENS DE SERVIÇOS E FROTAS -------------------------------------------------
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/ListaOrdensDeServicosFrotas/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaOrdensDeServicosFrotas(string sessionId, Stream inputStream);

        /// <summary>
        /// Each {placeholder} in a template must have a method parameter of the same name, and WCF
        /// binds path segments only to string parameters. Renaming a parameter without renaming its
        /// placeholder stops the operation from loading. The URI, not the method name, is what
        /// clients call, so editing a template breaks callers even when the method keeps its name.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/AtribuiSituacaoFaturadaAOrdensDeServicosFrotas/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO AtribuiSituacaoFaturadaAOrdensDeServicosFrotas(string sessionId, Stream inputStream);

        /// <summary>
        /// Because the body parameter is a Stream, WCF hands over the raw request bytes and does
        /// not bind them to a DTO. Declaring RequestFormat as JSON does not change this. The
        /// implementation decides how the body is parsed and what happens on an empty or malformed
        /// payload.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/EnviaEmailsDeNotificacaoDeOrdensDeServicosFrotas/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO EnviaEmailsDeNotificacaoDeOrdensDeServicosFrotas(string sessionId, Stream inputStream);

        //- REQUISIÇÕES DE COMPRAS ------------------------------------------------------
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/RequisicoesDeCompras/Lista/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaRequisicoesDeCompras(string sessionId, Stream inputStream);

        /// <summary>
        /// A call to /RequisicoesDeCompras/EmAberto/s1/7 binds sessionId to "s1" and idEmpresa to
        /// "7". Converting "7" to a number, and rejecting text that is not one, is left to the
        /// implementation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/RequisicoesDeCompras/EmAberto/{sessionId}/{idEmpresa}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaRequisicoesDeComprasEmAberto(string sessionId, string idEmpresa);
        
        /// <summary>
        /// The second literal segment tells this route apart from its neighbours that share the
        /// /RequisicoesDeCompras/ prefix. The segment is RequisicoesSemMapa here, Lista in the POST
        /// listing, and EmAberto in the open-requisitions query. This route has no filter argument
        /// beyond the session.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/RequisicoesDeCompras/RequisicoesSemMapa/{sessionId}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaRequisicoesDeComprasSemMapa(string sessionId);

        /// <summary>
        /// Binding is purely positional. In /RequisicoesDeCompras/Requisicao/s1/42, the value "42"
        /// becomes idRequisicao.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/RequisicoesDeCompras/Requisicao/{sessionId}/{idRequisicao}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaRequisicaoDeCompra(string sessionId, string idRequisicao);

        /// <summary>
        /// /RequisicoesDeCompras/VersaoDeRequisicao/s1/42/3 binds idRequisicao to "42" and
        /// numeroDaVersao to "3". Both stay strings until the implementation parses them.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/RequisicoesDeCompras/VersaoDeRequisicao/{sessionId}/{idRequisicao}/{numeroDaVersao}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaVersaoDeRequisicaoDeCompra(string sessionId, string idRequisicao, string numeroDaVersao);

        /// <summary>
        /// The route path alone selects this operation. Which requisitions it affects is carried
        /// only in the JSON body read from inputStream.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/RequisicoesDeCompras/AtribuiSituacaoDeCompraEncerrada/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO AtribuiSituacaoDeCompraEncerradaEmRequisicoes(string sessionId, Stream inputStream);

        /// <summary>
        /// This route and the one above sit under separate literal paths. A client reaches the two
        /// operations only by their distinct URIs, never by a flag in the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/RequisicoesDeCompras/DesfazSituacaoDeCompraEncerrada/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO DesfazSituacaoDeCompraEncerradaEmRequisicoes(string sessionId, Stream inputStream);

        /// <summary>
        /// The whole requisition arrives as the raw body stream. The path carries nothing but the
        /// session, so any identifier of the record being saved must come from the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/RequisicoesDeCompras/SalvaRequisicao/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaRequisicaoDeCompra(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/RequisicoesDeCompras/SolicitaPreAprovacao/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SolicitaPreAprovacaoDeRequisicaoDeCompra(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/RequisicoesDeCompras/SolicitaAprovacao/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SolicitaAprovacaoDeRequisicaoDeCompra(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/RequisicoesDeCompras/PreAprova/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO PreAprovaRequisicoesDeCompras(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/RequisicoesDeCompras/Aprova/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO AprovaRequisicoesDeCompras(string sessionId, Stream inputStream);

        //- ORDENS DE COMPRAS E ENTREGAS DE ORDENS --------------------------------------
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/OrdensDeCompras/Ordem/{sessionId}/{idOrdem}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaOrdemDeCompra(string sessionId, string idOrdem);

        /// <summary>
        /// /OrdensDeCompras/UltimaOrdemDaEmpresa/s1/7 binds idEmpresa to "7". The template has only
        /// that filter besides the session.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/OrdensDeCompras/UltimaOrdemDaEmpresa/{sessionId}/{idEmpresa}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaUltimaOrdemDeCompraDaEmpresa(string sessionId, string idEmpresa);

        /// <summary>
        /// dataInicial and dataFinal each occupy exactly one path segment. A date written with an
        /// unescaped '/' adds segments, so the request no longer matches this template. The date
        /// format accepted is whatever the implementation parses.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/OrdensDeCompras/OrdensDoPeriodo/{sessionId}/{dataInicial}/{dataFinal}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaOrdensDeComprasDoPeriodo(string sessionId, string dataInicial, string dataFinal);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/OrdensDeCompras/OrdensComprasDeServicosAgricolas/{sessionId}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaOrdensDeComprasDeServicosAgricolas(string sessionId);

        /// <summary>
        /// This route is bound to ListaItensDeOrdensDeComprasDoFornecedor. Clients address it by
        /// the OrdensDoFornecedor path, and idFornecedor arrives as a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/OrdensDeCompras/OrdensDoFornecedor/{sessionId}/{idFornecedor}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaItensDeOrdensDeComprasDoFornecedor(string sessionId, string idFornecedor);

        /// <summary>
        /// argumentoBusca is free text in a path segment. Reserved URI characters in it must be
        /// percent-encoded by the caller, and a raw '/' splits it into two segments that no longer
        /// match. How opcaoDeBusca selects the search is decided by the implementation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/OrdensDeComprasFrotasAVincular/{sessionId}/{opcaoDeBusca}/{argumentoBusca}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaOrdensDeComprasFrotasAVincular(string sessionId, string opcaoDeBusca, string argumentoBusca);

        /// <summary>
        /// Two identifiers follow the session in fixed order: supplier first, then company.
        /// Swapping them still matches the template and binds silently to the wrong parameters,
        /// because both are plain strings.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/OrdensDeCompraComSaldoAReceber/{sessionId}/{idFornecedor}/{idEmpresa}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaOrdensDeCompraComSaldoAReceber(string sessionId, string idFornecedor, string idEmpresa);

        /// <summary>
        /// Three string identifiers follow the session, in the order supplier, stock item, company.
        /// For /ItensDeOrdensDeComprasComSaldoAReceber/s1/10/20/30, idFornecedor is "10",
        /// idItemDeEstoque is "20" and idEmpresa is "30".
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/ItensDeOrdensDeComprasComSaldoAReceber/{sessionId}/{idFornecedor}/{idItemDeEstoque}/{idEmpresa}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaItensDeOrdensDeComprasComSaldoAReceber(string sessionId, string idFornecedor, string idItemDeEstoque, string idEmpresa);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/OrdensDeCompras/SalvaOrdem/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaOrdemDeCompra(string sessionId, Stream inputStream);

        /// <summary>
        /// This route sits at the root rather than under /OrdensDeCompras/, unlike the neighbouring
        /// purchase-order routes. Clients must use exactly this path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/AprovaOrdensDeCompras/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO AprovaOrdensDeCompras(string sessionId, Stream inputStream);

        /// <summary>
        /// Which order is deleted is carried in the POST body, not in the URI. A GET to this path
        /// does not match.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/OrdensDeCompras/ExcluiOrdem/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiOrdemDeCompra(string sessionId, Stream inputStream);

        /// <summary>
        /// idItemDeOrdemDeCompra identifies an order item rather than an order. The string is
        /// passed through unparsed.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/OrdensDeCompras/ListaEntregasDeItem/{sessionId}/{idItemDeOrdemDeCompra}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaEntregasDeItemDeOrdem(string sessionId, string idItemDeOrdemDeCompra);

        /// <summary>
        /// This route shares the SolicitaAprovacao literal with the requisition route above. The
        /// /OrdensDeCompras/ prefix keeps the two templates distinct in the dispatch table.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/OrdensDeCompras/SolicitaAprovacao/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SolicitaAprovacaoDeOrdemDeCompra(string sessionId, Stream inputStream);

        //- DFes (CTe, MDFe, NFe) -------------------------------------------------------
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/DFes/AutorizaDownload/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO AutorizaDownloadDeDFes(string sessionId);

        /// <summary>
        /// The resumo filters travel in the POST body. Only the session appears in the path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/DFes/ListaResumos/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaResumosDeDFes(string sessionId, Stream inputStream);

        /// <summary>
        /// /DFes/Resumo/s1/55 binds idResumo to "55". The operation takes no body even though a
        /// request format is declared.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/DFes/Resumo/{sessionId}/{idResumo}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaResumoDeDFe(string sessionId, string idResumo);

        /// <summary>
        /// A CNPJ written with its usual mask contains a '/'. That would split
        /// cnpjCpfDoDestinatario across two segments and miss this template, so the value must be
        /// sent without that character.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/DFes/ConsultaUltimoNsu/{sessionId}/{cnpjCpfDoDestinatario}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaUltimoNsu(string sessionId, string cnpjCpfDoDestinatario);

        /// <summary>
        /// The NSU to store comes from the body. The path does not name the recipient document,
        /// unlike the query route above.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/DFes/SalvaUltimoNsu/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaUltimoNsu(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/DFes/SalvaResumos/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaResumosDeDFes(string sessionId, Stream inputStream);

        /// <summary>
        /// The manifestation's content and target DFe are read from the body stream. The path
        /// identifies only the session.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/DFes/RegistraManifestacaoDoDestinatario/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO RegistraManifestacaoDoDestinatarioDeDFe(string sessionId, Stream inputStream);

        /// <summary>
        /// XML payloads arrive inside the raw body. Size and encoding handling are left entirely to
        /// the implementation reading inputStream.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/DFes/ArmazenaXmls/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ArmazenaXmls(string sessionId, Stream inputStream);

        /// <summary>
        /// idEmpresa is the only filter. A request without it has one segment fewer and does not
        /// match.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/DFes/NsusAusentes/{sessionId}/{idEmpresa}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaNsusAusentes(string sessionId, string idEmpresa);


        //- NOTAS FISCAIS DE ENTRADA ----------------------------------------------------
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/NotasFiscaisDeEntrada/{sessionId}/{dataDeEntradaInicial}/{dataDeEntradaFinal}/{lancadasEmContasAPagar}/{naoLancadasEmContasAPagar}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaNotasFiscaisDeEntrada(string sessionId, string dataDeEntradaInicial, string dataDeEntradaFinal, string lancadasEmContasAPagar, string naoLancadasEmContasAPagar);

        /// <summary>
        /// This POST variant carries its search criteria in the body. That lets criteria too long
        /// or too rich for path segments reach the implementation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/ListaNotasFiscaisDeEntradaContendo/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaNotasFiscaisDeEntradaContendo(string sessionId, Stream inputStream);

        /// <summary>
        /// The note to save is read from the body. The route accepts POST only.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/NotasFiscaisDeEntrada/SalvaNota/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaNotaFiscalDeCompra(string sessionId, Stream inputStream);

        /// <summary>
        /// Which integration to remove is carried in the body. The path names only the action.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/NotasFiscaisDeEntrada/ExcluiIntegracao/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiIntegracaoDeNotaFiscalDeEntrada(string sessionId, Stream inputStream);

        /// <summary>
        /// Four positional string segments follow the session, in the order company, supplier,
        /// limit date, note. The same '/' restriction as the other date routes applies to
        /// dataLimite.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/NotasFiscaisDeEntrada/CuponsFiscaisNaoAcobertados/{sessionId}/{idEmpresa}/{idFornecedor}/{dataLimite}/{idNota}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaCuponsFiscaisNaoAcobertados(string sessionId, string idEmpresa, string idFornecedor, string dataLimite, string idNota);

        /// <summary>
        /// This route has no filter arguments. The session alone drives the lookup.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/NotasFiscaisDeEntrada/ParametrosParaArquivamento/{sessionId}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaParametrosParaArquivamentoDeNotas(string sessionId);

        //- FRETES DE COMPRAS -----------------------------------------------------------
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/FretesDeCompras/{sessionId}/{incluirFretesALiquidar}/{incluirFretesLiquidados}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaFretesDeCompras(string sessionId, string incluirFretesALiquidar, string incluirFretesLiquidados);

        /// <summary>
        /// The freight identifiers travel in the POST body. This route complements the flag-based
        /// GET listing above it.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/ListaFretesDeComprasIdentificados/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaFretesDeComprasIdentificados(string sessionId, Stream inputStream);

        //- EQUIVALÊNCIAS DE FORNECEDOR -------------------------------------------------
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/EquivalenciasDeFornecedor/ListaPorClasseEValor/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaEquivalenciasDeFornecedorPorClasseEValor(string sessionId, Stream inputStream);

        //- MEDIÇÕES DE SERVIÇOS --------------------------------------------------------
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/MedicoesDeServicos/SalvaMedicao/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaMedicaoDeServico(string sessionId, Stream inputStream);

        /// <summary>
        /// /MedicoesDeServicos/Medicao/s1/8 binds idMedicao to "8". It stays a string until parsed.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/MedicoesDeServicos/Medicao/{sessionId}/{idMedicao}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaMedicaoDeServico(string sessionId, string idMedicao);

        /// <summary>
        /// The plural route name matches a body that may list several measurements. The exact shape
        /// is defined by whatever parses inputStream.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/MedicoesDeServicos/ExcluiMedicoes/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiMedicoes(string sessionId, Stream inputStream);

        //- CONHECIMENTOS DE TRANSPORTE -------------------------------------------------
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/ConhecimentosDeTransporte/SalvaConhecimento/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaConhecimentoDeTransporte(string sessionId, Stream inputStream);

        //- MAPAS DE COTAÇÕES -----------------------------------------------------------
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/MapasDeCotacoes/Arvore/{sessionId}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaArvoreDeMapasDeCotacoes(string sessionId);

        /// <summary>
        /// ano arrives as a string. Range checks and numeric conversion belong to the
        /// implementation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/MapasDeCotacoesDoAno/{sessionId}/{ano}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaMapasDeCotacoesDoAno(string sessionId, string ano);

        /// <summary>
        /// ano precedes mes in the path, and binding is positional. Swapping the two values still
        /// matches and binds them to the wrong parameters.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/MapasDeCotacoesDoMes/{sessionId}/{ano}/{mes}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaMapasDeCotacoesDoMes(string sessionId, string ano, string mes);

        /// <summary>
        /// idMapa is a single segment and must not contain an unescaped '/'.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/MapasDeCotacoes/Mapa/{sessionId}/{idMapa}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaMapaDeCotacoes(string sessionId, string idMapa);

        /// <summary>
        /// The whole map arrives as the body. The path carries only the session.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/MapasDeCotacoes/Salva/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaMapaDeCotacoes(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/MapasDeCotacoes/Exclui/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiMapaDeCotacoes(string sessionId, Stream inputStream);

        /// <summary>
        /// This route lives under the MapasDeCotacoes prefix, although its result is a purchase
        /// order. Its input is read from the body stream.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/MapasDeCotacoes/GeraOrdemDeCompra/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO GeraOrdemDeCompra(string sessionId, Stream inputStream);

        /// <summary>
        /// The range follows the same one-segment-per-date rule as the period listing of purchase
        /// orders. Each date must be written without an unescaped '/'.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/ComprasFrotas/{sessionId}/{dataInicial}/{dataFinal}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaComprasFrotas(string sessionId, string dataInicial, string dataFinal);
    }
}
