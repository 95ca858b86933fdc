/*
 * Exposes the Pecuaria features as a REST/JSON WCF contract: animal lookup by code, Movimentos de
 * Rebanho, Transferência de Animais, stock reports, Consumo de Rações, animal performance and
 * costs, and Lotes. Every operation takes sessionId from the URI and returns an ApiResponseDTO as
 * JSON. GET routes carry every filter in the path as strings. Save, delete and filtered-list
 * operations are POST routes that receive the raw body as a Stream for the implementation to
 * deserialize.
 */
using DataTransfer.DTO;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace VeldeVik.services
{
    /// <summary>
    /// As with the packing contract, the templates only route requests when the endpoint uses
    /// webHttpBinding with the webHttp behavior.
    /// </summary>
    [ServiceContract()]
    public interface IPecuariaAPIService
    {
        #region Menu QRCODE App

        /// <summary>
        /// codigo is taken from the path, so a code read from a QR label must be URL-encoded before
        /// it goes into the URL.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/Animais/ConsultaPeloCodigo/{sessionId}/{codigo}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaAnimalPeloCodigo(string sessionId, string codigo);
        #endregion

        #region Movimento de rebanho

        /// <summary>
        /// All six segments are required; no template here accepts fewer, so a caller without a
        /// filter value still has to send some segment in its place. Dates arrive as strings, and a
        /// value containing '/' would split into extra segments and fail to match.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/MovimentosDeRebanho/{sessionId}/{idLocal}/{idLote}/{idEmpresaGTA}/{dataInicial}/{dataFinal}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaMovimentosDeRebanho(string sessionId, string idLocal, string idLote, string idEmpresaGTA, string dataInicial, string dataFinal);

        /// <summary>
        /// Single lookup under the extra Movimento literal, which keeps it apart from the
        /// six-segment list route.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/MovimentosDeRebanho/Movimento/{sessionId}/{idMovimento}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaMovimentoDeRebanho(string sessionId, string idMovimento);

        /// <summary>
        /// The singular /MovimentoDeRebanho prefix is distinct from the plural /MovimentosDeRebanho
        /// used by the list, lookup and delete routes.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/MovimentoDeRebanho/Salva/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaMovimentoDeRebanho(string sessionId, Stream inputStream);

        /// <summary>
        /// Deletes movements chosen in the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/MovimentosDeRebanho/Exclui/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiMovimentosDeRebanho(string sessionId, Stream inputStream);

        #endregion

        #region Transferencia de Animal

        /// <summary>
        /// Saving a transfer is the only transfer operation on this REST contract.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/TransferenciaDeAnimais/Salva/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaTransferenciaDeAnimais(string sessionId, Stream inputStream);

        #endregion

        #region Relatórios

        /// <summary>
        /// The stock snapshot is taken on a single data segment, sent as a path string like the
        /// movement dates.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/AnimaisEmEstoque/Lista/{sessionId}/{idLocal}/{idLote}/{data}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaAnimaisEmEstoque(string sessionId, string idLocal, string idLote, string data);

        #endregion

        #region Consumo de Racoes
        /// <summary>
        /// A listing sent as POST so its filter travels in the JSON body rather than the path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/ListaConsumosDeRacoes/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaConsumosDeRacoes(string sessionId, Stream inputStream);

        /// <summary>
        /// Single lookup by idConsumo; save and list use separate top-level literals.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/ConsumoDeRacoes/{sessionId}/{idConsumo}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaConsumoDeRacoes(string sessionId, string idConsumo);

        /// <summary>
        /// Saves the consumption described in the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/SalvaConsumoDeRacoes/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaConsumoDeRacoes(string sessionId, Stream inputStream);
        #endregion

        #region Desempenho por Animal

        /// <summary>
        /// A filtered listing sent as POST with its criteria in the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/DesempenhoPorAnimal/Lista/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaDesempenhoPorAnimal(string sessionId, Stream inputStream);

        /// <summary>
        /// Looks up costs for one animal by the idAnimal path segment.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/CustosDeAnimal/Consulta/{sessionId}/{idAnimal}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaCustosDeAnimal(string sessionId, string idAnimal);

        #endregion

        #region Lotes

        /// <summary>
        /// Lists the Lotes of one local given by idLocal.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/Lotes/LotesDoLocal/{sessionId}/{idLocal}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaLotesDoLocal(string sessionId, string idLocal);

        /// <summary>
        /// Lookup by internal id; lookup by number is the POST route that follows.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/Lotes/Lote/{sessionId}/{idLote}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaLote(string sessionId, string idLote);

        /// <summary>
        /// The lote number comes from the body, not the path, unlike ConsultaLote.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Lotes/ConsultaLotePorNumero/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaLotePorNumero(string sessionId, Stream inputStream);

        /// <summary>
        /// Saves the lote sent in the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Lotes/SalvaLote/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaLote(string sessionId, Stream inputStream);

        /// <summary>
        /// Deletes through the body, like the other Exclui routes.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Lotes/ExcluiLote/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiLote(string sessionId, Stream inputStream);

        #endregion 
    }
}
