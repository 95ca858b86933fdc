/*
 * Declares the REST routes grouped under IRPF: listing entries, linking entries to a rural
 * property, the LCDPR layout listing, the balancete query, and SPED EFD ICMS IPI exports. Every
 * route carries a session id as a path segment and replies with the ApiResponseDTO wrapper. All
 * but one are POST routes whose input arrives as a raw Stream body, which the implementation reads
 * and deserializes itself, so RequestFormat has no effect on it.
 */
using DataTransfer.DTO;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace VeldeVik.services
{
    [ServiceContract]
    public interface IIrpfAPIService
    {
        #region "IRPF"

        #region "Lançamentos IRPF"

        /// <summary>
        /// Even this listing is a POST, so its input travels in the request body rather than in the
        /// URL.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "POST",
                                          UriTemplate = "/Lancamentos/Lista/{sessionId}",
                                          ResponseFormat = WebMessageFormat.Json,
                                          RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaLancamentos(string sessionId, Stream inputStream);

        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "POST",
                                          UriTemplate = "/LCDPR/VinculaLancamentosAImovelRural/{sessionId}",
                                          ResponseFormat = WebMessageFormat.Json,
                                          RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO VinculaLancamentosAImovelRural(string sessionId, Stream inputStream);

        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "POST",
                                          UriTemplate = "/LCDPR/ListaLCDPRLayoutAlterData/{sessionId}",
                                          ResponseFormat = WebMessageFormat.Json,
                                          RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaLCDPRLayoutAlterData(string sessionId, Stream inputStream);

        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "POST",
                                          UriTemplate = "/ConsultaBalancete/{sessionId}",
                                          ResponseFormat = WebMessageFormat.Json,
                                          RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaBalancete(string sessionId, Stream inputStream);

        #endregion "Lançamentos IRPF"

        #region "SPED EFD ICMS IPI"

        /// <summary>
        /// This is the one GET route. idEmpresa is a path variable and therefore a string, so any
        /// conversion to a number happens in the implementation.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                                          UriTemplate = "/SpedEfdIcmsIpi/Exportacoes/{sessionId}/{idEmpresa}",
                                          ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaExportacoesEfdIcmsIpi(string sessionId, string idEmpresa);

        [OperationContract]
        [WebInvoke(Method = "POST",
                   UriTemplate = "/SpedEfdIcmsIpi/GeraExportacao/{sessionId}",
                   ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json,
                   RequestFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        ApiResponseDTO GeraExportacaoEfdIcmsIpi(string sessionId, Stream inputStream);

        /// <summary>
        /// Deletion is done by POST with the selection in the body, since the route has no id in
        /// its path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
                   UriTemplate = "/SpedEfdIcmsIpi/ExcluiExportacoes/{sessionId}",
                   ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json,
                   RequestFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        ApiResponseDTO ExcluiExportacoesEfdIcmsIpi(string sessionId, Stream inputStream);

        #endregion "SPED EFD ICMS IPI"

        #endregion "IRPF"
    }
}
