/*
 * Declares the REST contract for a mobile client: a version check, login, listings of input
 * applications and service orders, and the postings that create, change or delete records. Login
 * and the version check are the only routes without a session id, so they are the only ones a
 * client can call before it has one. Every write is a POST with a raw Stream body that the
 * implementation deserializes itself, and every write replies with ApiResponseMDTO. Its types come
 * from RemoteMobileDataTransfer, not from the DataTransfer namespaces used by the other contracts.
 */
using RemoteMobileDataTransfer.DTO;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace VeldeVik.services
{
    [ServiceContract]
    public interface IMobileAPIService
    {
        #region "Consultas"

        /// <summary>
        /// The string result goes out as a quoted JSON string literal, since ResponseFormat is Json
        /// and the body style is left at Bare.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
                   UriTemplate = "/ConsultaVersaoDoServico",
                   ResponseFormat = WebMessageFormat.Json)]
        string ConsultaVersaoDoServico();

        /// <summary>
        /// The login input arrives in the request body rather than the URL, and the Stream
        /// parameter means WCF leaves it unparsed.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
                   UriTemplate = "/Login",
                   ResponseFormat = WebMessageFormat.Json,
                   RequestFormat = WebMessageFormat.Json)]
        ApiResponseMDTO Login(Stream inputStream);

        /// <summary>
        /// Both listing routes return their own DTO type directly rather than the ApiResponseMDTO
        /// wrapper that the writes use.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
                   UriTemplate = "/ListaAplicacoesDeInsumos/{sessionId}",
                   ResponseFormat = WebMessageFormat.Json)]
        AplicacoesDeInsumosMDTO ListaAplicacoesDeInsumos(string sessionId);

        [OperationContract]
        [WebInvoke(Method = "GET",
                   UriTemplate = "/ListaOrdensDeServicos/{sessionId}",
                   ResponseFormat = WebMessageFormat.Json)]
        OrdensDeServicosMDTO ListaOrdensDeServicos(string sessionId);

        #endregion "Consultas"

        #region "Apontamentos"

        /// <summary>
        /// Insumo applications have separate Inclui and Altera routes, while retiradas and
        /// devolucoes below each have a single Salva route plus an Exclui route.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
                   UriTemplate = "/IncluiAplicacaoDeInsumo/{sessionId}",
                   ResponseFormat = WebMessageFormat.Json,
                   RequestFormat = WebMessageFormat.Json)]
        ApiResponseMDTO IncluiAplicacaoDeInsumo(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
                   UriTemplate = "/AlteraAplicacaoDeInsumo/{sessionId}",
                   ResponseFormat = WebMessageFormat.Json,
                   RequestFormat = WebMessageFormat.Json)]
        ApiResponseMDTO AlteraAplicacaoDeInsumo(string sessionId, Stream inputStream);

        /// <summary>
        /// Deletion is a POST as well. The record to delete is identified in the body, because no
        /// id appears in the path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
                   UriTemplate = "/ExcluiAplicacaoDeInsumo/{sessionId}",
                   ResponseFormat = WebMessageFormat.Json,
                   RequestFormat = WebMessageFormat.Json)]
        ApiResponseMDTO ExcluiAplicacaoDeInsumo(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
                   UriTemplate = "/SalvaRetiradaDeInsumo/{sessionId}",
                   ResponseFormat = WebMessageFormat.Json,
                   RequestFormat = WebMessageFormat.Json)]
        ApiResponseMDTO SalvaRetiradaDeInsumo(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
                   UriTemplate = "/ExcluiRetiradaDeInsumo/{sessionId}",
                   ResponseFormat = WebMessageFormat.Json,
                   RequestFormat = WebMessageFormat.Json)]
        ApiResponseMDTO ExcluiRetiradaDeInsumo(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
                   UriTemplate = "/SalvaDevolucaoDeInsumo/{sessionId}",
                   ResponseFormat = WebMessageFormat.Json,
                   RequestFormat = WebMessageFormat.Json)]
        ApiResponseMDTO SalvaDevolucaoDeInsumo(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
                   UriTemplate = "/ExcluiDevolucaoDeInsumo/{sessionId}",
                   ResponseFormat = WebMessageFormat.Json,
                   RequestFormat = WebMessageFormat.Json)]
        ApiResponseMDTO ExcluiDevolucaoDeInsumo(string sessionId, Stream inputStream);

        /// <summary>
        /// Service-order postings follow the same Salva and Exclui pairing as the insumo routes
        /// above.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
                   UriTemplate = "/SalvaApontamentoDeOrdemDeServico/{sessionId}",
                   ResponseFormat = WebMessageFormat.Json,
                   RequestFormat = WebMessageFormat.Json)]
        ApiResponseMDTO SalvaApontamentoDeOrdemDeServico(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
                   UriTemplate = "/ExcluiApontamentoDeOrdemDeServico/{sessionId}",
                   ResponseFormat = WebMessageFormat.Json,
                   RequestFormat = WebMessageFormat.Json)]
        ApiResponseMDTO ExcluiApontamentoDeOrdemDeServico(string sessionId, Stream inputStream);

        /// <summary>
        /// EncerraOrdemDeServico and AprovaOrdemDeServico are separate routes, and each takes its
        /// input from the raw Stream body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
                   UriTemplate = "/EncerraOrdemDeServico/{sessionId}",
                   ResponseFormat = WebMessageFormat.Json,
                   RequestFormat = WebMessageFormat.Json)]
        ApiResponseMDTO EncerraOrdemDeServico(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
                   UriTemplate = "/AprovaOrdemDeServico/{sessionId}",
                   ResponseFormat = WebMessageFormat.Json,
                   RequestFormat = WebMessageFormat.Json)]
        ApiResponseMDTO AprovaOrdemDeServico(string sessionId, Stream inputStream);

        #endregion "Apontamentos"
    }
}
