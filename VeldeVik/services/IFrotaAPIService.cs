/*
 * Declares REST routes under three path prefixes. IntegracaoNuntec and IntegracaoTortaRix share
 * the same six-route layout (event tree, day events, one event, sync, parameters and saving
 * parameters); AbastecimentosDeCombustiveis holds the third group. GETs read only string path
 * segments, while POSTs read the session from the path and the raw body through a Stream. Each
 * route answers with an ApiResponseDTO as JSON.
 */
using DataTransfer.DTO;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace VeldeVik.services
{
    /// <summary>
    /// Esta interface define um WCF que responde a chamadas via REST para uso do módulo de Frota:
    /// abastecimentos de combustíveis e as integrações com os sistemas de abastecimento Nuntec e TortaRix.
    /// </summary>
    [ServiceContract]
    public interface IFrotaAPIService
    {
        /// <summary>
        /// The session is the only input; no filter travels with this GET.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/IntegracaoNuntec/ArvoreDeEventos/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaArvoreDeEventosNuntec(string sessionId);

        /// <summary>
        /// dataDoEvento is a single path segment, so a date written with slashes cannot be sent
        /// unencoded. Parsing it is up to the implementation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/IntegracaoNuntec/EventosDoDia/{sessionId}/{dataDoEvento}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaEventosNuntec(string sessionId, string dataDoEvento);

        /// <summary>
        /// idEvento arrives as text in the path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/IntegracaoNuntec/Evento/{sessionId}/{idEvento}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaEventoNuntec(string sessionId, string idEvento);

        /// <summary>
        /// The body, possibly empty, arrives raw in inputStream. The schedule started in Program
        /// calls its service directly and does not go through this route.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/IntegracaoNuntec/Sincroniza/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SincronizaNuntec(string sessionId, Stream inputStream);

        /// <summary>
        /// A session-only GET, like the event tree route.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/IntegracaoNuntec/Parametros/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaParametrosDeIntegracaoNuntec(string sessionId);

        /// <summary>
        /// The values to store travel in the body and stay out of the URL.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/IntegracaoNuntec/SalvaParametros/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaParametrosDeIntegracaoNuntec(string sessionId, Stream inputStream);

        /// <summary>
        /// Mirrors the IntegracaoNuntec routes one for one; only the prefix and method names
        /// differ.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/IntegracaoTortaRix/ArvoreDeEventos/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaArvoreDeEventosTortaRix(string sessionId);

        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/IntegracaoTortaRix/EventosDoDia/{sessionId}/{dataDoEvento}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaEventosTortaRix(string sessionId, string dataDoEvento);

        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/IntegracaoTortaRix/Evento/{sessionId}/{idEvento}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaEventoTortaRix(string sessionId, string idEvento);

        /// <summary>
        /// Same POST shape as SincronizaNuntec.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/IntegracaoTortaRix/Sincroniza/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SincronizaTortaRix(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/IntegracaoTortaRix/Parametros/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaParametrosDeIntegracaoTortaRix(string sessionId);

        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/IntegracaoTortaRix/SalvaParametros/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaParametrosDeIntegracaoTortaRix(string sessionId, Stream inputStream);

        /// <summary>
        /// Both period bounds are mandatory path segments, dataInicial first, with the same slash
        /// restriction as dataDoEvento.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/AbastecimentosDeCombustiveis/AbastecimentosDoPeriodo/{sessionId}/{dataInicial}/{dataFinal}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaAbastecimentosDeCombustiveis(string sessionId, string dataInicial, string dataFinal);

        /// <summary>
        /// A single fueling selected by idAbastecimento in the path, as text.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/AbastecimentosDeCombustiveis/Abastecimento/{sessionId}/{idAbastecimento}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaAbastecimentoDeCombustivel(string sessionId, string idAbastecimento);

        /// <summary>
        /// Saving and excluding both use POST with the data in the body; there is no PUT or DELETE
        /// route.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/AbastecimentosDeCombustiveis/SalvaAbastecimento/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaAbastecimentoDeCombustivel(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/AbastecimentosDeCombustiveis/ExcluiAbastecimento/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiAbastecimentoDeCombustivel(string sessionId, Stream inputStream);
    }
}
