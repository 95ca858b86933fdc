/*
 * Declares a WCF contract that exposes ManutencoesDeAtivoFixo, Depreciacoes, ItensDoImobilizado,
 * HistoricoDeHorimetroOdometro and CustosDeManutencao operations as JSON over HTTP. It follows the
 * same scheme as IGraosAPIService. GET routes take every input as a string path segment bound by
 * name. POST routes take sessionId from the path and the body as a raw Stream. Every operation
 * returns ApiResponseDTO.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using DataTransfer.DTO;

namespace VeldeVik.services
{
    [ServiceContract]
    public interface IImobilizadoAPIService
    {
        /// <summary>
        /// The list is a POST, so any filter travels in the body stream rather than in the path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/ManutencoesDeAtivoFixo/Lista/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaManutencoesDeAtivoFixo(string sessionId, Stream inputStream);

        /// <summary>
        /// This GET also has three segments under ManutencoesDeAtivoFixo. It is told apart from the
        /// Lista and Salva routes by its verb. idManutencao arrives as path text.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/ManutencoesDeAtivoFixo/{sessionId}/{idManutencao}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaManutencaoDeAtivoFixo(string sessionId, string idManutencao);

        [OperationContract]
        [WebInvoke(Method = "POST",
           UriTemplate = "/ManutencoesDeAtivoFixo/Salva/{sessionId}",
           ResponseFormat = WebMessageFormat.Json,
           RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaManutencaoDeAtivoFixo(string sessionId, Stream inputStream);

        /// <summary>
        /// Deletion of one or more records uses POST with the targets in the body, not the DELETE
        /// verb.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
           UriTemplate = "/ManutencoesDeAtivoFixo/Exclui/{sessionId}",
           ResponseFormat = WebMessageFormat.Json,
           RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiManutencoesDeAtivoFixo(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Depreciacoes/ListaDepreciacoes/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaDepreciacoes(string sessionId, Stream inputStream);

        /// <summary>
        /// Only sessionId is passed, so this route has no way to filter the list.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/ItensDoImobilizado/ItensProxy/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaItensDoImobilizadoProxy(string sessionId);

        /// <summary>
        /// Although the name is singular, what to delete is read only from the body stream.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/ItensDoImobilizado/Exclui/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiItemDoImobilizado(string sessionId, Stream inputStream);

        /// <summary>
        /// This and the next two routes each update one setting of ItensDoImobilizado from a
        /// body-only payload.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/ItensDoImobilizado/SalvaTaxaDeValorResidual/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaTaxaDeValorResidual(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/ItensDoImobilizado/SalvaContaDebitoDepreciacao/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaContaDebitoDepreciacao(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/ItensDoImobilizado/SalvaContaCreditoDepreciacao/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaContaCreditoDepreciacao(string sessionId, Stream inputStream);

        /// <summary>
        /// idItemDeImobilizado is bound as a string from the last path segment, so any numeric
        /// check happens after binding.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/HistoricoDeHorimetroOdometro/{sessionId}/{idItemDeImobilizado}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaHistoricoDeHorimetroOdometro(string sessionId, string idItemDeImobilizado);

        /// <summary>
        /// This report takes its criteria from the body, following the same POST-list form as
        /// ListaDepreciacoes.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
           UriTemplate = "/CustosDeManutencao/ListaCustosDeManutencaoAnalitico/{sessionId}",
           ResponseFormat = WebMessageFormat.Json,
           RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaCustosDeManutencaoAnalitico(string sessionId, Stream inputStream);
    }
}
