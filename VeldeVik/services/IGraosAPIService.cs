/*
 * Declares a WCF contract that exposes grain operations as JSON over HTTP. Each method is bound by
 * WebInvoke to an HTTP verb and a UriTemplate, and WCF fills each string parameter from the path
 * variable with the same name. GET routes carry all their inputs in the path. POST routes take
 * only sessionId from the path and receive the request body as a raw Stream. Every operation
 * returns ApiResponseDTO and every route includes sessionId, so callers always get the same
 * response type whatever the payload.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using DataTransfer.DTO;

namespace VeldeVik.services
{
    /// <summary>
    /// The WebInvoke routes and JSON formats only take effect on an endpoint that uses
    /// WebHttpBehavior (webHttp). Operation names default to the method names, so each method here
    /// needs a distinct name.
    /// </summary>
    [ServiceContract]
    public interface IGraosAPIService
    {
        /// <summary>
        /// The three path variables bind by name and must be strings, because WCF only binds path
        /// segments to string. For example, GET /Fretes/s1/7/A gives sessionId "s1", idAnoAgricola
        /// "7" and safra "A". Any conversion to a number happens after binding.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/Fretes/{sessionId}/{idAnoAgricola}/{safra}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaFretes(string sessionId, string idAnoAgricola, string safra);

        /// <summary>
        /// With a Stream parameter, WCF hands the whole body to inputStream unparsed, so this
        /// signature does not fix the payload shape. The Stream must be the only body parameter,
        /// which is why sessionId comes from the path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
           UriTemplate = "/ListaFretesIdentificados/{sessionId}",
           ResponseFormat = WebMessageFormat.Json,
           RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaFretesIdentificados(string sessionId, Stream inputStream);

        /// <summary>
        /// Clients must call the paths exactly as declared. This route sits under /Romaneios/ while
        /// VerificaDuplicidadesEmRomaneio below has no prefix, so editing any template breaks
        /// existing callers.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Romaneios/SalvaRomaneioDeEntrada/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaRomaneioDeEntrada(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
           UriTemplate = "/VerificaDuplicidadesEmRomaneio/{sessionId}",
           ResponseFormat = WebMessageFormat.Json,
           RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO VerificaDuplicidadesEmRomaneio(string sessionId, Stream inputStream);

        /// <summary>
        /// Deletion uses POST with the target in the body rather than the DELETE verb. The same
        /// holds for every Exclui route in this contract.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
           UriTemplate = "/Romaneios/ExcluiRomaneio/{sessionId}",
           ResponseFormat = WebMessageFormat.Json,
           RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiRomaneio(string sessionId, Stream inputStream);

        /// <summary>
        /// The path gives idCultura before idAnoAgricola. WCF matches variables to parameters by
        /// name, not by position.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/CargasPorLavoura/{sessionId}/{idCultura}/{idAnoAgricola}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaCargasPorLavoura(string sessionId, string idCultura, string idAnoAgricola);

        /// <summary>
        /// This list operation is declared as POST, so whatever criteria it needs travel in the
        /// body stream rather than in the path. ListaCustosDeArmazenagem follows the same form.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/ClassificacoesDeProdutos/Lista/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaClassificacoesDeProdutos(string sessionId, Stream inputStream);

        /// <summary>
        /// The literal segments Tabelas and Tabela, together with the different segment counts,
        /// keep this route and ConsultaTabelaDeCustosDeRecepcao apart.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/TabelasDeCustosDeRecepcao/Tabelas/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaTabelasDeCustosDeRecepcao(string sessionId);

        /// <summary>
        /// idTabela arrives as the raw path text, so a non-numeric segment still reaches the
        /// operation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/TabelasDeCustosDeRecepcao/Tabela/{sessionId}/{idTabela}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaTabelaDeCustosDeRecepcao(string sessionId, string idTabela);

        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/TabelasDeCustosDeRecepcao/SalvaTabela/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaTabelaDeCustosDeRecepcao(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
           UriTemplate = "/TabelasDeCustosDeRecepcao/ExcluiTabela/{sessionId}",
           ResponseFormat = WebMessageFormat.Json,
           RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiTabelaDeCustosDeRecepcao(string sessionId, Stream inputStream);

        /// <summary>
        /// The calculation takes its input only from the body, so the path identifies the session
        /// and nothing else.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/CustosDeArmazenagem/Calcula/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO CalculaCustosDeArmazenagem(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/CustosDeArmazenagem/Lista/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaCustosDeArmazenagem(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/CustosDeArmazenagem/SalvaQuebrasTecnicas/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaQuebrasTecnicas(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/CustosDeArmazenagem/SalvaTransferenciaDeRetencoes/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaTransferenciaDeRetencoes(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/CustosDeArmazenagem/ExcluiTransferenciaDeRetencoes/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiTransferenciaDeRetencoes(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/ClassificacoesDeProdutos/SalvaClassificacao/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaClassificacaoDeProduto(string sessionId, Stream inputStream);

        /// <summary>
        /// Unlike the other POST routes here, this one sets no RequestFormat, so the WCF default
        /// applies to the request side.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/CustosEstimadosDeProdutosAgricolas/Salva/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaCustosEstimadosDeProdutosAgricolas(string sessionId, Stream inputStream);

        /// <summary>
        /// This route shares the CustosEstimadosDeProdutosAgricolas prefix with the Salva route
        /// above. The GET verb and the four-segment shape separate the two.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/CustosEstimadosDeProdutosAgricolas/{sessionId}/{idAnoAgricola}/{safra}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaCustosEstimadosDeProdutosAgricolas(string sessionId, string idAnoAgricola, string safra);
    }
}
