/*
 * Declares the stock module's REST interface as a WCF contract. Each operation is bound to an HTTP
 * verb and a URI template, and each one answers with an ApiResponseDTO serialized as JSON. Saves,
 * deletions, listings and reports are POSTs: their JSON body reaches the implementation as a raw
 * Stream, so reading and deserializing it is left to the implementing class. Lookups by identifier
 * are GETs whose values travel only as path segments. Every template starts its variables with
 * {sessionId}, and every method takes sessionId as its first parameter.
 */
using DataTransfer.DTO;
using Domain.entity;
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace VeldeVik.services
{
    /// <summary>
    /// Esta interface define um WCF que responde a chamadas via REST para uso do módulo de Estoque.
    /// 
    /// Se for modificar uma assinatura, favor sempre utilizar parâmetros nomeados para realizar
    /// chamadas com estas assinaturas.
    /// </summary>
    [ServiceContract]
    public interface IEstoquesAPIService
    {
        /// <summary>
        /// The {sessionId} path variable binds to the sessionId parameter by name. Renaming the
        /// parameter without also changing the template makes WCF reject the contract when the
        /// service is opened. Because the last parameter is a Stream, the request body is passed
        /// through unparsed, so any JSON the client posts has to be read by the implementation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/ConsultaRelatorioDeEstoque/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaRelatorioDeEstoque(string sessionId, Stream inputStream);

        /// <summary>
        /// Templates are matched segment by segment, so this route and the plain
        /// ConsultaRelatorioDeEstoque route never collide: their first literal segment differs.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/ConsultaRelatorioDeEstoquePorItemELocal/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaRelatorioDeEstoquePorItemELocal(string sessionId, Stream inputStream);

        /// <summary>
        /// This is the same report family as the two operations above, reached through its own
        /// literal first segment and fed by the posted body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/ConsultaRelatorioDeEstoquePorLocal/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaRelatorioDeEstoquePorLocal(string sessionId, Stream inputStream);

        /// <summary>
        /// This is the only transfer route in this contract. Looking up and deleting a transfer are
        /// exposed in IEstoquesService through ConsultaTransferenciaDeEstoque and
        /// ExcluiTransferenciaDeEstoque.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/SalvaTransferenciaDeEstoque/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaTransferenciaDeEstoque(string sessionId, Stream inputStream);

        /// <summary>
        /// The Beneficiamentos routes share one prefix, and the action is the second segment.
        /// Listing and consulting also use POST, so whatever identifies or filters the records
        /// comes in the body, not the URL.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Beneficiamentos/Lista/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaBeneficiamentos(string sessionId, Stream inputStream);

        /// <summary>
        /// The record to consult is not in the path; it has to come from the posted JSON read off
        /// the Stream.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Beneficiamentos/Consulta/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaBeneficiamento(string sessionId, Stream inputStream);

        /// <summary>
        /// Saving and deleting differ from the routes above only in the action segment, so the path
        /// alone decides which operation runs.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Beneficiamentos/Salva/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaBeneficiamento(string sessionId, Stream inputStream);

        /// <summary>
        /// The deletion target arrives in the body, not as a path variable.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Beneficiamentos/Exclui/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiBeneficiamento(string sessionId, Stream inputStream);

        /// <summary>
        /// The Fabricacoes routes mirror the Beneficiamentos layout: a shared prefix, the action as
        /// the second segment, and the data in the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Fabricacoes/Lista/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaFabricacoes(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Fabricacoes/Consulta/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaFabricacao(string sessionId, Stream inputStream);

        /// <summary>
        /// SalvaFabricacao and SalvaFabricacoes differ only in their final action segment. A client
        /// posting to the wrong one reaches a different operation with a different body expected.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Fabricacoes/SalvaFabricacao/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaFabricacao(string sessionId, Stream inputStream);

        /// <summary>
        /// This is the plural save route, kept apart from the singular one so that each can parse
        /// its own body shape.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Fabricacoes/SalvaFabricacoes/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaFabricacoes(string sessionId, Stream inputStream);

        /// <summary>
        /// Deletion arrives as a POST with the target in the body, like the other Exclui routes in
        /// this contract.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Fabricacoes/Exclui/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiFabricacao(string sessionId, Stream inputStream);

        /// <summary>
        /// The RequisicoesDeMateriais routes cover listing and saving here. Approving, closing,
        /// reopening, consulting and deleting requisitions are operations of IEstoquesService
        /// instead.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/RequisicoesDeMateriais/Lista/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaRequisicoesDeMateriais(string sessionId, Stream inputStream);

        /// <summary>
        /// This route saves the requisition itself. Withdrawals and returns against it are posted
        /// to their own routes below.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/RequisicoesDeMateriais/Salva/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaRequisicaoDeMaterial(string sessionId, Stream inputStream);

        /// <summary>
        /// A withdrawal is saved through its own action segment, separate from the requisition
        /// save.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/RequisicoesDeMateriais/SalvaRetirada/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaRetiradaDeMaterial(string sessionId, Stream inputStream);

        /// <summary>
        /// A return is saved through a third action segment under the same prefix.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/RequisicoesDeMateriais/SalvaDevolucao/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaDevolucaoDeMaterial(string sessionId, Stream inputStream);

        /// <summary>
        /// Retorna uma lista com os itens de estoque do tipo especificado.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/ItensDeEstoque/ItensDoTipo/{sessionId}/{idTipo}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaItensDeEstoqueDoTipo(string sessionId, string idTipo);

        /// <summary>
        /// This GET declares no Stream and no RequestFormat. It needs nothing beyond the session
        /// segment, so there is no body to read.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/ItensDeEstoque/ProdutosNaoAgricolas/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaProdutosNaoAgricolas(string sessionId);

        /// <summary>
        /// The ItensDeEstoque writes are POSTs, while the two listings above are GETs that take
        /// only path values.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/ItensDeEstoque/Salva/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaItemDeEstoque(string sessionId, Stream inputStream);

        /// <summary>
        /// Deletion goes through the body, unlike the GET listings that share this prefix.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/ItensDeEstoque/Exclui/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiItemDeEstoque(string sessionId, Stream inputStream);

        /// <summary>
        /// The supplier whose equivalences are listed is not in the path; it comes from the posted
        /// JSON.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/EquivalenciasFornecedores/ListaEquivalenciasDoFornecedor/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaEquivalenciasDoFornecedor(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/EquivalenciasFornecedores/Salva/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaEquivalenciaDeFornecedor(string sessionId, Stream inputStream);

        /// <summary>
        /// Both identifiers arrive as strings because UriTemplate path variables bind to string
        /// parameters. Converting them to numbers, and deciding what to do with text that does not
        /// parse, is the implementation's job. The path order is storage location first, then item.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/CustosMediosDosEstoques/CustoMedio/{sessionId}/{idLocalDeArmazenagem}/{idItemDeEstoque}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaCustoMedio(string sessionId, string idLocalDeArmazenagem, string idItemDeEstoque);

        /// <summary>
        /// This route carries no action segment, so /UnidadesDeMedida/{sessionId} itself is the
        /// listing. The writes add SalvaUnidade or ExcluiUnidade as the second segment.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/UnidadesDeMedida/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaUnidadesDeMedida(string sessionId);

        /// <summary>
        /// Saving a unit of measure is a POST with the unit in the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/UnidadesDeMedida/SalvaUnidade/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaUnidadeDeMedida(string sessionId, Stream inputStream);

        /// <summary>
        /// Deleting a unit of measure is a POST with the target in the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/UnidadesDeMedida/ExcluiUnidade/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiUnidadeDeMedida(string sessionId, Stream inputStream);

        /// <summary>
        /// idAjuste is a string path segment for the same reason as the identifiers of
        /// ConsultaCustoMedio, so parsing it falls to the implementation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/AjustesDeEstoque/Ajuste/{sessionId}/{idAjuste}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaAjusteDeEstoque(string sessionId, string idAjuste);

        /// <summary>
        /// Saving and deleting adjustments mirror the units-of-measure layout: SalvaAjuste and
        /// ExcluiAjuste are the action segments.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/AjustesDeEstoque/SalvaAjuste/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaAjusteDeEstoque(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/AjustesDeEstoque/ExcluiAjuste/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiAjusteDeEstoque(string sessionId, Stream inputStream);

        /// <summary>
        /// The scale routes have no GET lookup in this contract; every Balancas operation is a POST
        /// with the scale data in the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Balancas/Salva/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaBalanca(string sessionId, Stream inputStream);

        /// <summary>
        /// Blocking and unblocking are separate routes rather than one route with a flag, so the
        /// path alone selects the state change.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Balancas/Bloqueia/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO BloqueiaBalanca(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Balancas/Desbloqueia/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO DesbloqueiaBalanca(string sessionId, Stream inputStream);

        /// <summary>
        /// This route sits under /Balancas/, while the matching offline weighings listing sits
        /// under /Pesagens/.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Balancas/EncerraPesagemOffline/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO EncerraPesagemOffline(string sessionId, Stream inputStream);

        /// <summary>
        /// dataInicial and dataFinal are raw path segments. A value containing '/' would split into
        /// extra segments and no longer match this template, and the date text format is set only
        /// by whatever parses it in the implementation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/Pesagens/PesagensParaUsoOffline/{sessionId}/{idBalanca}/{dataInicial}/{dataFinal}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaPesagensParaUsoOffline(string sessionId, string idBalanca, string dataInicial, string dataFinal);

        /// <summary>
        /// The item identifier is a string path variable, like every GET identifier in this
        /// contract.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/Lotes/LotesDoItem/{sessionId}/{idItemDeEstoque}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaLotesDoItem(string sessionId, string idItemDeEstoque);

        /// <summary>
        /// A lot is looked up by identifier through GET, but the lookup by number below is a POST,
        /// so the number travels in the body instead.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/Lotes/Lote/{sessionId}/{idLote}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaLote(string sessionId, string idLote);

        /// <summary>
        /// The lot number comes from the posted JSON, so no characters in it can interfere with
        /// template matching.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Lotes/ConsultaLotePorNumero/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaLotePorNumero(string sessionId, Stream inputStream);

        /// <summary>
        /// Saving and deleting lots follow the same POST-with-body pattern, with SalvaLote and
        /// ExcluiLote as action segments.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Lotes/SalvaLote/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaLote(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Lotes/ExcluiLote/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiLote(string sessionId, Stream inputStream);

        /// <summary>
        /// The registration processes are listed by POST but fetched one at a time by GET with
        /// idProcesso in the path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/ProcessosDeCadastroDeItensDeEstoque/ListaProcessos/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaProcessosDeCadastroDeItensDeEstoque(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/ProcessosDeCadastroDeItensDeEstoque/Processo/{sessionId}/{idProcesso}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaProcessoDeCadastroDeItemDeEstoque(string sessionId, string idProcesso);

        /// <summary>
        /// Events are saved by POST, with the event data in the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/ProcessosDeCadastroDeItensDeEstoque/SalvaEvento/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaEventoDeCadastroDeItemDeEstoque(string sessionId, Stream inputStream);

        /// <summary>
        /// The plain movement report and the Peps variant below are separate routes, each with its
        /// own literal first segment.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/RelatorioDeMovimentacaoDeEstoque/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaRelatorioDeMovimentacaoDeEstoque(string sessionId, Stream inputStream);

        /// <summary>
        /// This is the Peps variant of the movement report, posted with its own body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/RelatorioDeMovimentacaoDeEstoquePeps/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaRelatorioDeMovimentacaoDeEstoquePeps(string sessionId, Stream inputStream);
    }
}
