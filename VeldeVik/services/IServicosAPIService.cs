/*
 * Declares the JSON-over-HTTP surface of the services area as a WCF web contract. Each operation
 * maps one HTTP verb and one URI template to a method that returns ApiResponseDTO, serialized as
 * JSON. Every route carries a sessionId path segment. GET routes carry their other arguments as
 * further path segments, while POST routes take theirs from the request body. The body reaches
 * each POST operation as a raw Stream, so parsing it is left to the implementing class, and this
 * contract alone fixes the wire shape that clients depend on.
 */
using DataTransfer.DTO;
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace VeldeVik.services
{
   /// <summary>
   /// Routes are resolved from the verb plus the UriTemplate, so no two operations may share the
   /// same verb and template.
   /// </summary>
   [ServiceContract]
   public interface IServicosAPIService
   {
      /// <summary>
      /// Because the parameter is a Stream, WCF hands over the request body without deserializing
      /// it, even though RequestFormat is set to Json.
      /// </summary>
      [OperationContract]
      [WebInvoke(Method = "POST", UriTemplate = "/ListaFilaDeFaturamento/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
      ApiResponseDTO ListaFilaDeFaturamento(string sessionId, Stream inputStream);

      /// <summary>
      /// Template variables bind to parameters by name, and WCF requires path-segment variables to
      /// be strings. That is why idEmpresa and serieDaNota arrive as text, and any conversion
      /// belongs to the implementation.
      /// </summary>
      [OperationContract]
      [WebInvoke(Method = "GET", UriTemplate = "/NumeroDoUltimoLote/{sessionId}/{idEmpresa}/{serieDaNota}", ResponseFormat = WebMessageFormat.Json)]
      ApiResponseDTO ConsultaNumeroDoUltimoLote(string sessionId, string idEmpresa, string serieDaNota);

      /// <summary>
      /// The route sits under /LotesDeRps while the rest use /NotasFiscaisDeServicos,
      /// /ContratosDeServicos and similar prefixes, so clients must use this exact path.
      /// </summary>
      [OperationContract]
      [WebInvoke(Method = "POST", UriTemplate = "/LotesDeRps/SalvaLoteSincrono/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
      ApiResponseDTO SalvaLoteDeRpsSincrono(string sessionId, Stream inputStream);

      [OperationContract]
      [WebInvoke(Method = "POST", UriTemplate = "/NotasFiscaisDeServicos/CriaNota/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
      ApiResponseDTO CriaNotaFiscalDeServicos(string sessionId, Stream inputStream);

      [OperationContract]
      [WebInvoke(Method = "POST", UriTemplate = "/NotasFiscaisDeServicos/CriaNotasAPartirDaFila/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
      ApiResponseDTO CriaNotasFiscaisDeServicosAPartirDaFila(string sessionId, Stream inputStream);

      /// <summary>
      /// {idNota} must match the parameter name exactly; if either side is renamed without the
      /// other, WCF rejects the contract when the host opens.
      /// </summary>
      [OperationContract]
      [WebInvoke(Method = "GET", UriTemplate = "/NotasFiscaisDeServicos/ConsultaNota/{sessionId}/{idNota}", ResponseFormat = WebMessageFormat.Json)]
      ApiResponseDTO ConsultaNotaFiscalDeServicos(string sessionId, string idNota);

      /// <summary>
      /// Year and month are separate segments. For example, /ListaNotas/abc/3/2024/5 binds
      /// idEmpresa "3", ano "2024" and mes "5", and the contract does not validate these strings.
      /// </summary>
      [OperationContract]
      [WebInvoke(Method = "GET", UriTemplate = "/NotasFiscaisDeServicos/ListaNotas/{sessionId}/{idEmpresa}/{ano}/{mes}", ResponseFormat = WebMessageFormat.Json)]
      ApiResponseDTO ListaNotasDaEmpresaNoMes(string sessionId, string idEmpresa, string ano, string mes);

      [OperationContract]
      [WebInvoke(Method = "POST", UriTemplate = "/NotasFiscaisDeServicos/ListaNotasDasFaturas/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
      ApiResponseDTO ListaNotasDasFaturas(string sessionId, Stream inputStream);

      [OperationContract]
      [WebInvoke(Method = "POST", UriTemplate = "/NotasFiscaisDeServicos/SalvaNota/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
      ApiResponseDTO SalvaNotaFiscalDeServicos(string sessionId, Stream inputStream);

      /// <summary>
      /// Cancelling and checking the cancellation conditions are separate routes with the same body
      /// style, so a client can call the check first, though the contract does not enforce that
      /// order.
      /// </summary>
      [OperationContract]
      [WebInvoke(Method = "POST", UriTemplate = "/NotasFiscaisDeServicos/CancelaNota/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
      ApiResponseDTO CancelaNotaFiscalDeServicos(string sessionId, Stream inputStream);

      [OperationContract]
      [WebInvoke(Method = "POST", UriTemplate = "/NotasFiscaisDeServicos/VerificaCondicoesParaCancelamento/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
      ApiResponseDTO VerificaCondicoesParaCancelamentoDeNotaFiscalDeServicos(string sessionId, Stream inputStream);

      [OperationContract]
      [WebInvoke(Method = "POST", UriTemplate = "/NotasFiscaisDeServicos/ListaNotasParaEnvioPorEmail/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
      ApiResponseDTO ListaNotasFiscaisParaEnvioPorEmail(string sessionId, Stream inputStream);

      [OperationContract]
      [WebInvoke(Method = "POST", UriTemplate = "/NotasFiscaisDeServicos/RegistraEnvioDeNFesPorEmail/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
      ApiResponseDTO RegistraEnvioDeNFesPorEmail(string sessionId, Stream inputStream);

      [OperationContract]
      [WebInvoke(Method = "POST", UriTemplate = "/CartaDeCustas/GeraTexto/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
      ApiResponseDTO GeraTextoDeCartaDeCustas(string sessionId, Stream inputStream);

      /// <summary>
      /// Both flags are path strings, as in /ContratosDeServicos/abc/true/false, and how each value
      /// is read is decided by the implementation.
      /// </summary>
      [OperationContract]
      [WebInvoke(Method = "GET", UriTemplate = "/ContratosDeServicos/{sessionId}/{incluirContratosAtivos}/{incluirContratosInativos}", ResponseFormat = WebMessageFormat.Json)]
      ApiResponseDTO ListaContratosDeServicos(string sessionId, string incluirContratosAtivos, string incluirContratosInativos);

      [OperationContract]
      [WebInvoke(Method = "GET", UriTemplate = "/ContratosDeServicos/Contrato/{sessionId}/{idContrato}", ResponseFormat = WebMessageFormat.Json)]
      ApiResponseDTO ConsultaContratoDeServicos(string sessionId, string idContrato);

      [OperationContract]
      [WebInvoke(Method = "POST", UriTemplate = "/ContratosDeServicos/SalvaContrato/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
      ApiResponseDTO SalvaContratoDeServicos(string sessionId, Stream inputStream);

      /// <summary>
      /// Deletion is exposed as a POST with a JSON body rather than an HTTP DELETE, so clients must
      /// send the identifying data in the body.
      /// </summary>
      [OperationContract]
      [WebInvoke(Method = "POST", UriTemplate = "/ContratosDeServicos/ExcluiContrato/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
      ApiResponseDTO ExcluiContratoDeServicos(string sessionId, Stream inputStream);

      /// <summary>
      /// Takes only the session and has no paging parameters, so the whole list comes back in one
      /// response.
      /// </summary>
      [OperationContract]
      [WebInvoke(Method = "GET", UriTemplate = "/ServicosNbs/ServicosAnaliticos/{sessionId}", ResponseFormat = WebMessageFormat.Json)]
      ApiResponseDTO ListaServicosNbsAnaliticos(string sessionId);

      [OperationContract]
      [WebInvoke(Method = "GET", UriTemplate = "/ServicosNbs/Servico/{sessionId}/{idServico}", ResponseFormat = WebMessageFormat.Json)]
      ApiResponseDTO ConsultaServicoNbs(string sessionId, string idServico);

      /// <summary>
      /// This route and /ServicosISS/Servico/{sessionId}/{idServico} differ in segment count, so
      /// WCF can tell them apart even though both are GETs under the same prefix.
      /// </summary>
      [OperationContract]
      [WebInvoke(Method = "GET", UriTemplate = "/ServicosISS/{sessionId}", ResponseFormat = WebMessageFormat.Json)]
      ApiResponseDTO ListaServicosISS(string sessionId);

      [OperationContract]
      [WebInvoke(Method = "GET", UriTemplate = "/ServicosISS/Servico/{sessionId}/{idServico}", ResponseFormat = WebMessageFormat.Json)]
      ApiResponseDTO ConsultaServicoISS(string sessionId, string idServico);

      [OperationContract]
      [WebInvoke(Method = "POST", UriTemplate = "/ServicosISS/SalvaServico/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
      ApiResponseDTO SalvaServicoISS(string sessionId, Stream inputStream);
   }
}
