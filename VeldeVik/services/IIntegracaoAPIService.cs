/*
 * Declares the REST contract through which other systems read data from this program and submit
 * incoming invoices and purchase orders over HTTP with JSON. WebInvoke binds each operation to a
 * URI template whose segments map by name onto string parameters, starting with a token or session
 * id. The reads are GET routes returning a typed list, the ApiResponseDTO wrapper or a raw Stream;
 * the two writes are POST routes. Route shapes must stay distinct, because WCF will not open a
 * service whose templates for the same method match the same paths.
 */
using DataTransfer.DTO;
using DataTransfer.Proxy;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace VeldeVik.services
{
    [ServiceContract]
    public interface IIntegracaoAPIService
    {
        #region "Consulta"

        /// <summary>
        /// This is the only route here keyed by a session id rather than a token; either one
        /// arrives as the first path segment. Because it is a path segment, a value containing a
        /// slash or another reserved character must be percent-encoded by the caller, or the
        /// template will not match.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                          UriTemplate = "/OrigensDeIntegracao/{sessionId}",
                                          ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaOrigensDeIntegracao(string sessionId);

        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                           UriTemplate = "/PerfisDeUsuarios/{token}",
                                           ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaPerfisDeUsuarios(string token);

        /// <summary>
        /// The routes under the /BI prefix reply with the ApiResponseDTO wrapper rather than a bare
        /// list.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                          UriTemplate = "/BI/Despesas/{token}",
                                          ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaDespesas(string token);

        /// <summary>
        /// Same data as /BalancosDeLavouras but under the BI prefix, returned as an ApiResponseDTO
        /// instead of a raw stream.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                          UriTemplate = "/BI/BalancosDeLavouras/{token}",
                                          ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaBalancosDeLavourasJson(string token);

        /// <summary>
        /// A Stream return bypasses the JSON serializer: the bytes the implementation writes go out
        /// unchanged, so ResponseFormat does not shape this body.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                          UriTemplate = "/BalancosDeLavouras/{token}",
                                          ResponseFormat = WebMessageFormat.Json)]
        Stream ListaBalancosDeLavouras(string token);

        /// <summary>
        /// Typed list results are serialized by WCF as a bare JSON array, since no BodyStyle is set
        /// and the default is Bare.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                              UriTemplate = "/ContasAPagar/{token}",
                                              ResponseFormat = WebMessageFormat.Json)]
        System.Collections.Generic.List<ContaAPagarIntegracaoDTO> ListaContasAPagar(string token);

        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                           UriTemplate = "/ItensDoImobilizado/{token}",
                                           ResponseFormat = WebMessageFormat.Json)]
        System.Collections.Generic.List<ItemDeImobilizadoIntegracaoDTO> ListaItensDoImobilizado(string token);

        /// <summary>
        /// The period routes carry their dates as path strings because a UriTemplate path variable
        /// can only bind to a string parameter; any conversion of dataInicial and dataFinal to
        /// dates happens in the implementation.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                           UriTemplate = "/AbastecimentosDeCombustivel/{token}/{dataInicial}/{dataFinal}",
                                           ResponseFormat = WebMessageFormat.Json)]
        System.Collections.Generic.List<AbastecimentoDeCombustivelIntegracaoDTO> ListaAbastecimentosDeCombustivel(string token, string dataInicial, string dataFinal);

        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                           UriTemplate = "/EstoquesDePecas/{token}",
                                           ResponseFormat = WebMessageFormat.Json)]
        System.Collections.Generic.List<EstoqueDePecaIntegracaoDTO> ListaEstoquesDePecas(string token);

        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                           UriTemplate = "/ManutencoesDoImobilizado/{token}/{dataInicial}/{dataFinal}",
                                           ResponseFormat = WebMessageFormat.Json)]
        System.Collections.Generic.List<ManutencaoDeImobilizadoIntegracaoDTO> ListaManutencoesDoImobilizado(string token, string dataInicial, string dataFinal);

        /// <summary>
        /// This route and the reference-data routes after it share the one-token shape and differ
        /// only in their literal first segment. That literal is what keeps their templates from
        /// colliding.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                           UriTemplate = "/Empresas/{token}",
                                           ResponseFormat = WebMessageFormat.Json)]
        System.Collections.Generic.List<EmpresaIntegracaoDTO> ListaEmpresas(string token);

        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                           UriTemplate = "/FornecedoresAtivos/{token}",
                                           ResponseFormat = WebMessageFormat.Json)]
        System.Collections.Generic.List<FornecedorIntegracaoDTO> ListaFornecedoresAtivos(string token);

        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                           UriTemplate = "/ItensDeEstoqueAtivos/{token}",
                                           ResponseFormat = WebMessageFormat.Json)]
        System.Collections.Generic.List<ItemDeEstoqueIntegracaoDTO> ListaItensDeEstoqueAtivos(string token);

        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                           UriTemplate = "/UnidadesDeMedidaAtivas/{token}",
                                           ResponseFormat = WebMessageFormat.Json)]
        System.Collections.Generic.List<UnidadeDeMedidaIntegracaoDTO> ListaUnidadesDeMedidaAtivas(string token);

        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                           UriTemplate = "/Culturas/{token}",
                                           ResponseFormat = WebMessageFormat.Json)]
        System.Collections.Generic.List<CulturaIntegracaoDTO> ListaCulturas(string token);

        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                           UriTemplate = "/CentrosDeInvestimentosAtivos/{token}",
                                           ResponseFormat = WebMessageFormat.Json)]
        System.Collections.Generic.List<CentroDeInvestimentoIntegracaoDTO> ListaCentrosDeInvestimentosAtivos(string token);

        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                           UriTemplate = "/InscricoesEstaduaisAtivas/{token}",
                                           ResponseFormat = WebMessageFormat.Json)]
        System.Collections.Generic.List<InscricaoEstadualIntegracaoDTO> ListaInscricoesEstaduaisAtivas(string token);

        /// <summary>
        /// Like ListaBalancosDeLavouras, this returns a raw Stream, and so do the OrcadoRealizado,
        /// LancamentosContabeis and CustosAgricolasPorEtapa routes below.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                           UriTemplate = "/ParcelasDeFinanciamentos/{token}",
                                           ResponseFormat = WebMessageFormat.Json)]
        Stream ListaParcelasDeFinanciamentos(string token);

        /// <summary>
        /// numeroOrcamento and versaoOrcamento are path strings as well, so a number or version
        /// that looks numeric still arrives as text.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                              UriTemplate = "/OrcadoRealizado/{token}/{numeroOrcamento}/{versaoOrcamento}",
                                              ResponseFormat = WebMessageFormat.Json)]
        Stream ListaOrcadoRealizado(string token, string numeroOrcamento, string versaoOrcamento);

        /// <summary>
        /// /LancamentosContabeis and /LancamentosContabeisDoPeriodo are different literals and also
        /// differ in segment count, so the two templates never compete for a request.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                              UriTemplate = "/LancamentosContabeis/{token}",
                                              ResponseFormat = WebMessageFormat.Json)]
        Stream ListaLancamentosContabeis(string token);

        /// <summary>
        /// Period variant of /LancamentosContabeis; its dates are path strings as in the other period
        /// routes.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                              UriTemplate = "/LancamentosContabeisDoPeriodo/{token}/{dataInicial}/{dataFinal}",
                                              ResponseFormat = WebMessageFormat.Json)]
        Stream ListaLancamentosContabeisDoPeriodo(string token, string dataInicial, string dataFinal);

        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                              UriTemplate = "/CustosAgricolasPorEtapa/{token}",
                                              ResponseFormat = WebMessageFormat.Json)]
        Stream ListaCustosAgricolasPorEtapa(string token);

        #endregion "Consulta"

        #region "Inclusão"

        /// <summary>
        /// The request body is taken as a raw Stream in the last parameter, so WCF hands over the
        /// unparsed bytes and the implementation must read and deserialize the JSON itself;
        /// RequestFormat does not apply to such a body.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "POST",
                                           UriTemplate = "/NotasFiscaisDeEntrada/SalvaNota/{token}",
                                           RequestFormat = WebMessageFormat.Json,
                                           ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaNotaFiscalDeEntrada(string token, Stream inputStream);

        /// <summary>
        /// Unlike /NotasFiscaisDeEntrada/SalvaNota, the JSON body is bound directly to the request DTO by WCF.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "POST",
                                           UriTemplate = "/OrdensDeCompras/SalvaOrdem/{token}",
                                           RequestFormat = WebMessageFormat.Json,
                                           ResponseFormat = WebMessageFormat.Json)]
        OrdemDeCompraIntegracaoResponseDTO SalvaOrdemDeCompra(string token, OrdemDeCompraIntegracaoRequestDTO ordemDTO);

        #endregion "Inclusão"
    }
}
