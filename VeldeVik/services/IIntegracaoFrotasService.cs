/*
 * Declares the GET routes of the fleet integration, which return service orders, incoming invoices
 * and service-order file lists as JSON, and a single file as a raw Stream. Each route starts with
 * a token, and all but the single-file route then take the customer's CNPJ, so every input arrives
 * as a path string.
 */
using DataTransfer.DTO;
using DataTransfer.IntegracaoFrotas;
using DataTransfer.Proxy;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace VeldeVik.services
{
    [ServiceContract]
    public interface IIntegracaoFrotasService
    {
        #region "Consulta"

        /// <summary>
        /// OrdemDeServicoDTO and NotasFiscaisDeEntradaDTO are written with their full namespace,
        /// which pins the type to DataTransfer.IntegracaoFrotas while three DTO namespaces are
        /// imported.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
                   UriTemplate = "/OrdensDeServicos/{token}/{cnpjDoCliente}/{dataInicial}/{dataFinal}",
                   ResponseFormat = WebMessageFormat.Json)]
        List<DataTransfer.IntegracaoFrotas.OrdemDeServicoDTO> OrdensDeServicos(string token, string cnpjDoCliente, string dataInicial, string dataFinal);

        [OperationContract]
        [WebInvoke(Method = "GET",
                   UriTemplate = "/NotasFiscaisDeEntrada/{token}/{cnpjDoCliente}/{dataInicial}/{dataFinal}",
                   ResponseFormat = WebMessageFormat.Json)]
        DataTransfer.IntegracaoFrotas.NotasFiscaisDeEntradaDTO NotasFiscaisDeEntrada(string token, string cnpjDoCliente, string dataInicial, string dataFinal);

        [OperationContract]
        [WebInvoke(Method = "GET",
                   UriTemplate = "/ArquivosDeOS/{token}/{cnpjDoCliente}/{numeroDaOS}",
                   ResponseFormat = WebMessageFormat.Json)]
        List<DataTransfer.DTO.ArquivoDeOrdemDeServicoFrotasDTO> ListaArquivosDeOS(string token, string cnpjDoCliente, string numeroDaOS);

        /// <summary>
        /// Returns the file's bytes without serialization; idArquivo is text because it is a path
        /// variable.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
                   UriTemplate = "/ArquivoDeOS/{token}/{idArquivo}",
                   ResponseFormat = WebMessageFormat.Json)]
        Stream ConsultaArquivoDeOS(string token, string idArquivo);

        #endregion "Consulta"
    }
}
