using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using DataTransfer.DTO;

namespace VeldeVik.services
{
    [ServiceContract]
    public interface IVendasAPIService
    {
        #region Contratos

        /// <summary>
        /// Retorna a lista de contratos do ano em questão
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="idAnoAgricola"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/ContratosDeVendaDeGraos/{sessionId}/{idAnoAgricola}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaContratosDoAno(string sessionId, string idAnoAgricola);

        /// <summary>
        /// Retorna uma lista de contratos do cliente
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="idEmpresa"></param>
        /// <param name="idCliente"></param>
        /// <param name="idAnoAgricola"></param>
        /// <param name="idItemDeEstoque"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/ContratosDeVendaDeGraos/{sessionId}/{idEmpresa}/{idCliente}/{idAnoAgricola}/{idItemDeEstoque}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaContratosDoCliente(string sessionId, string idEmpresa, string idCliente, string idAnoAgricola, string idItemDeEstoque);

        /// <summary>
        /// Retorna lista de contratos de vendas de granos com entrega autorizada
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="idItemDeEstoque"></param>
        /// <param name="idCliente"></param>
        /// <param name="idAnoAgricola"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/ContratosComEntregaAutorizada/{sessionId}/{idItemDeEstoque}/{idCliente}/{idAnoAgricola}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaContratosComEntregaAutorizada(string sessionId, string idItemDeEstoque, string idCliente, string idAnoAgricola);

        /// <summary>
        /// Retorna a lista de contratos da empresa e cliente informados
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="idEmpresa"></param>
        /// <param name="idCliente"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/ContratosDaEmpresaECliente/{sessionId}/{idEmpresa}/{idCliente}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaContratosDaEmpresaECliente(string sessionId, string idEmpresa, string idCliente);

        #endregion Contratos

        #region Notas Fiscal de Saída

        /// <summary>
        /// Retorna a lista de confirmações de entrega para granos que estão disponíveis para faturamento
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/ListaConfirmacoesDeEntrega/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaConfirmacoesDeEntrega(string sessionId, Stream inputStream);

        /// <summary>
        /// Retorna a lista de notas fiscais de saída disponíveis para manutenção
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/ListaNotasFiscaisDeSaida/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaNotasFiscaisDeSaida(string sessionId, Stream inputStream);

        /// <summary>
        /// Salva uma Nota Fiscal de Saída
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/NotasFiscaisDeSaida/SalvaNota/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaNotaFiscalDeSaida(string sessionId, Stream inputStream);

        /// <summary>
        /// Salva solicitações de venda para clientes inadimplentes
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/NotasFiscaisDeSaida/SalvaSolicitacaoDeVendaAInadimplente/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaSolicitacaoDeVendaAInadimplente(string sessionId, Stream inputStream);

        /// <summary>
        /// Gera o relatório dos itens informados
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/NotasFiscaisDeSaida/RelatorioDeItens/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO RelatorioDeItens(string sessionId, Stream inputStream);

        /// <summary>
        /// Retorna uma Nota Fiscal de Saída
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="idNota"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/NotasFiscaisDeSaida/Nota/{sessionId}/{idNota}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaNotaFiscalDeSaida(string sessionId, string idNota);

        /// <summary>
        /// Registra o cancelamento de uma NFe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/NotasFiscaisDeSaida/RegistraCancelamentoDeNFe/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO RegistraCancelamentoDeNFe(string sessionId, Stream inputStream);

        /// <summary>
        /// Salva o XML de envio na NF
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/NotasFiscaisDeSaida/GeraXmlEnvio/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO GeraXmlDeNFeDeSaidaEnvio(string sessionId, Stream inputStream);

        /// <summary>
        /// Transmite uma NFe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/NotasFiscaisDeSaida/TransmiteNFe/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO TransmiteNFe(string sessionId, Stream inputStream);

        /// <summary>
        /// Gera o preview da DANFE de uma nota fiscal
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/NotasFiscaisDeSaida/GeraDanfePreview/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO GeraDanfePreview(string sessionId, Stream inputStream);

        /// <summary>
        /// Gera a DANFE definitva de uma NFe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/NotasFiscaisDeSaida/GeraDanfe/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO GeraDanfe(string sessionId, Stream inputStream);

        #endregion Notas Fiscal de Saída

        /// <summary>
        /// Retorna as vendas gravadas no período informado
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="dataInicial"></param>
        /// <param name="dataFinal"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/RelatorioDeVendas/{sessionId}/{dataInicial}/{dataFinal}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO RelatorioDeVendas(string sessionId, string dataInicial, string dataFinal);

        #region Naturezas de Operação

        /// <summary>
        /// Retorna uma lista de natureza de operação
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/NaturezasDeOperacoes/{sessionId}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaNaturezasDeOperacoes(string sessionId);

        /// <summary>
        /// Consulta uma natureza de operação
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="idNatureza"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/NaturezaDeOperacao/{sessionId}/{idNatureza}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaNaturezaDeOperacao(string sessionId, string idNatureza);

        /// <summary>
        /// Salva uma natureza de operação
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/SalvaNaturezaDeOperacao/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaNaturezaDeOperacao(string sessionId, Stream inputStream);


        /// <summary>
        /// Exclui uma natureza de operação
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/ExcluiNaturezaDeOperacao/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiNaturezaDeOperacao(string sessionId, Stream inputStream);

        #endregion Naturezas de Operação

        #region Fretes de Vendas

        /// <summary>
        /// Retorna a lista de fretes de vendas
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="incluirFretesALiquidar"></param>
        /// <param name="incluirFretesLiquidados"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/FretesDeVendas/{sessionId}/{incluirFretesALiquidar}/{incluirFretesLiquidados}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaFretesDeVendas(string sessionId, string incluirFretesALiquidar, string incluirFretesLiquidados);

        /// <summary>
        /// Retorna a lista de fretes de vendas que estão no inputStream
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/ListaFretesDeVendasIdentificados/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaFretesDeVendasIdentificados(string sessionId, Stream inputStream);

        #endregion Fretes de Vendas

        #region Notas Fiscal de Serviço

        /// <summary>
        /// Retorna a Lista de pedidos de venda (BusinessObjectsEncerrantes.VendasCompras.PedidoVenda) que
        /// para serem transformados em Notas Fiscais de Serviços
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/ListaPedidosDeVenda/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaPedidosDeVenda(string sessionId, Stream inputStream);

        /// <summary>
        /// Retorna uma lista com todas vendas de um pedido passado
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/ListaVendasPorPedido/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaVendasPorPedido(string sessionId, Stream inputStream);

        /// <summary>
        /// Retornar um Pedido de Venda com base no ID passado pela a AOS.
        /// Necessário no momento em que o Cliente vai para a imagem de nota fiscal de serviço,
        /// para atualizar o endereço de entrega.
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="idPedido"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/PedidosDeVenda/Pedido/{sessionId}/{idPedido}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaPedidoDeVenda(string sessionId, string idPedido);

        /// <summary>
        /// Retornar um Pedido de Venda com base na empresa e no número do pedido.
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="idEmpresa"></param>
        /// <param name="numeroDoPedido"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/PedidosDeVenda/PedidoDaEmpresaENumero/{sessionId}/{idEmpresa}/{numeroDoPedido}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaPedidoDeVendaDaEmpresaENumero(string sessionId, string idEmpresa, string numeroDoPedido);

        #endregion Notas Fiscal de Serviço

        #region Faturas

        /// <summary>
        /// Returns the bills for the year and month given in the path. Both arrive as strings and
        /// must be parsed by the implementation, so a request such as "/Faturas/{sessionId}/x/y"
        /// still reaches this operation and has to be rejected there.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/Faturas/{sessionId}/{ano}/{mes}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaFaturas(string sessionId, string ano, string mes);

        #endregion Faturas

        #region MDFes

        /// <summary>
        /// Retorna a lista de MDFes
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/MDFes/Lista/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaMDFes(string sessionId, Stream inputStream);

        /// <summary>
        /// Retorna um MDFe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="idMDFe"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/MDFes/{sessionId}/{idMDFe}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaMDFe(string sessionId, string idMDFe);

        /// <summary>
        /// Salva um MDFe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "MDFes/Salva/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaMDFe(string sessionId, Stream inputStream);

        /// <summary>
        /// Registra a transmissão do MDFe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "MDFes/RegistraTransmissao/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO RegistraTransmissaoDeMDFe(string sessionId, Stream inputStream);

        /// <summary>
        /// Registra a rejeição do MDFe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "MDFes/RegistraRejeicao/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO RegistraRejeicaoDeMDFe(string sessionId, Stream inputStream);

        /// <summary>
        /// Registra a rejeição do Evento do MDFe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "MDFes/RegistraRejeicaoDeEvento/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO RegistraRejeicaoDeEventoDeMDFe(string sessionId, Stream inputStream);

        /// <summary>
        /// Registra a autorizacao de uso do MDFe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "MDFes/RegistraAutorizacaoDeUso/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO RegistraAutorizacaoDeUsoDeMDFe(string sessionId, Stream inputStream);

        /// <summary>
        /// Registra o cancelamento do MDFe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "MDFes/RegistraCancelamento/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO RegistraCancelamentoDeMDFe(string sessionId, Stream inputStream);

        /// <summary>
        /// Registra o encerramento do Mdfe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "MDFes/RegistraEncerramento/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO RegistraEncerramentoDeMDFe(string sessionId, Stream inputStream);

        /// <summary>
        /// Exclui um MDFe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "MDFes/Exclui/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiMDFe(string sessionId, Stream inputStream);

        /// <summary>
        /// Registra a adição de condutor
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "MDFes/RegistraAdicaoDeCondutor/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO RegistraAdicaoDeCondutorDeMDFe(string sessionId, Stream inputStream);

        #endregion MDFes

        #region CTe

        /// <summary>
        /// Retorna a lista de CTes
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/CTes/Lista/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaCTes(string sessionId, Stream inputStream);

        /// <summary>
        /// Retorna a lista de CTes identificados
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/CTes/ListaCTesIdentificados/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaCTesIdentificados(string sessionId, Stream inputStream);

        /// <summary>
        /// Retorna a lista de CTes sem MDFe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/CTes/ListaCTesSemMDFe/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaCTesSemMDFe(string sessionId, Stream inputStream);

        /// <summary>
        /// Retorna um CTe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="idCTe"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/CTes/{sessionId}/{idCTe}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaCTe(string sessionId, string idCTe);

        /// <summary>
        /// Consulta o último numero de CTe válido para a inscrição estadual informada
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="idInscricaoEstadual"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/CTes/NumeroDoUltimoCTe/{sessionId}/{idInscricaoEstadual}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaNumeroDoUltimoCTe(string sessionId, string idInscricaoEstadual);

        /// <summary>
        /// Salva um CTe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "CTes/Salva/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaCTe(string sessionId, Stream inputStream);

        /// <summary>
        /// Registra a transmissão do CTe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "CTes/RegistraTransmissao/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO RegistraTransmissaoDeCTe(string sessionId, Stream inputStream);

        /// <summary>
        /// Registra a rejeição do CTe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "CTes/RegistraRejeicao/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO RegistraRejeicaoDeCTe(string sessionId, Stream inputStream);

        /// <summary>
        /// Registra a rejeição do Evento do CTe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "CTes/RegistraRejeicaoDeEvento/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO RegistraRejeicaoDeEventoDeCTe(string sessionId, Stream inputStream);

        /// <summary>
        /// Registra a autorizacao de uso do CTe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "CTes/RegistraAutorizacaoDeUso/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO RegistraAutorizacaoDeUsoDeCTe(string sessionId, Stream inputStream);

        /// <summary>
        /// Registra o cancelamento do CTe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "CTes/RegistraCancelamento/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO RegistraCancelamentoDeCTe(string sessionId, Stream inputStream);

        /// <summary>
        /// Registra o encerramento do CTe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "CTes/RegistraEncerramento/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO RegistraEncerramentoDeCTe(string sessionId, Stream inputStream);

        /// <summary>
        /// Registra o envio por email do CTe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "CTes/RegistraEnvioPorEmail/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO RegistraEnvioDeCTePorEmail(string sessionId, Stream inputStream);

        /// <summary>
        /// Exclui um CTe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "CTes/Exclui/{sessionId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiCTe(string sessionId, Stream inputStream);

        #endregion CTe

        #region Outros

        /// <summary>
        /// Retorna a lista de situações tributárias de NFe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/SituacoesTributarias/{sessionId}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaSituacoesTributarias(string sessionId);

        /// <summary>
        /// Retorna a lista de classes tributárias para o ICMS da NFe
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/ClassesTributarias/{sessionId}", ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaClassesTributarias(string sessionId);

        #endregion Outros
    }
}
