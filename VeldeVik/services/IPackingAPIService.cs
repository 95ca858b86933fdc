/*
 * Exposes the packing operations as a REST/JSON WCF contract: packing houses, Embaladeiras, Ordens
 * de Producao, Entradas de matéria prima, Fichas Técnicas, production pallets, Expedicoes,
 * Descartes, Notas Fiscais and delivery confirmations. Every operation returns an ApiResponseDTO
 * serialized as JSON and takes sessionId as a URI segment. Lookups and plain lists are GET routes
 * that carry every input in the path. Saves, deletions and filtered listings are POST routes whose
 * body arrives as a raw Stream for the implementation to read and deserialize. The routes stay
 * distinct through their literal prefixes and segment counts, so a renamed template must keep them
 * that way.
 */
using DataTransfer.DTO;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace VeldeVik.services
{
    /// <summary>
    /// The WebInvoke templates below only drive routing when the endpoint uses the WCF web
    /// programming model, meaning webHttpBinding with the webHttp behavior; under a SOAP binding
    /// they are ignored.
    /// </summary>
    [ServiceContract()]
    public interface IPackingAPIService
    {
        #region Packing
        /// <summary>
        /// UriTemplate path variables bind by name to string parameters, so sessionId and every id
        /// below arrive as text, and any numeric conversion or validation must happen in the
        /// implementation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/PackingHouses/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaPackingHouses(string sessionId);

        /// <summary>
        /// The singular /PackingHouse literal keeps this single-item lookup apart from the plural
        /// /PackingHouses list; idPacking must be the segment after sessionId.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/PackingHouse/{sessionId}/{idPacking}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaPackingHouse(string sessionId, string idPacking);

        #endregion

        #region Embaladeiras 

        /// <summary>
        /// The list sits under /Embaladeiras/ListaEmbaladeiras, while a single Embaladeira is
        /// fetched under the singular /Embaladeira prefix, so the two shapes cannot collide.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/Embaladeiras/ListaEmbaladeiras/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaEmbaladeiras(string sessionId);

        /// <summary>
        /// With a Stream parameter, WCF passes the request body through unparsed, so the
        /// implementation reads and deserializes the JSON itself.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Embaladeiras/SalvaEmbaladeira/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaEmbaladeira(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/Embaladeira/{sessionId}/{idEmbaladeira}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaEmbaladeira(string sessionId, string idEmbaladeira);

        /// <summary>
        /// Deletion is a POST whose selection comes from the body rather than an HTTP DELETE with
        /// an id in the path, so clients must send POST to this route.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/ExcluiEmbaladeiras/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiEmbaladeiras(string sessionId, Stream inputStream);

        /// <summary>
        /// This listing is a POST so that its filter can travel in the JSON body; the GET routes
        /// here have no body and take every input from the path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/ProducaoPorEmbaladeira/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaProducaoPorEmbaladeira(string sessionId, Stream inputStream);

        /// <summary>
        /// Same request shape as ListaProducaoPorEmbaladeira; only the literal segment differs, and
        /// that is what selects the conciliated listing.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/ProducaoConciliadaPorEmbaladeira/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaProducaoConciliadaPorEmbaladeira(string sessionId, Stream inputStream);

        #endregion

        #region Ordens de Producao

        /// <summary>
        /// A single POST route serves the save; the contract does not say whether it creates or
        /// updates, which the implementation decides from the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/OrdensDeProducao/SalvaOrdemDeProducao/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaOrdemDeProducao(string sessionId, Stream inputStream);

        /// <summary>
        /// Takes only the session, so this tree view cannot be narrowed by packing house through
        /// the URL.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/OrdensDeProducao/ListaArvore/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaArvoreDeOrdensDeProducaoPacking(string sessionId);

        /// <summary>
        /// This template and the next two share the /OrdensDeProducao/Lista prefix and differ only
        /// in segment count, which is how WCF picks one: /OrdensDeProducao/Lista/s/7 lands here,
        /// and one more segment selects ListaOrdensDeProducaoAno.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/OrdensDeProducao/Lista/{sessionId}/{idPacking}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaOrdensDeProducaoPacking(string sessionId, string idPacking);

        /// <summary>
        /// ano is received as a string and is not range-checked by the contract; a non-numeric
        /// value still matches the template and must be handled by the implementation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/OrdensDeProducao/Lista/{sessionId}/{idPacking}/{ano}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaOrdensDeProducaoAno(string sessionId, string idPacking, string ano);

        /// <summary>
        /// Adds mes as the last segment; each of the four variables must be present, because a
        /// missing segment turns the request into the shorter template.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/OrdensDeProducao/Lista/{sessionId}/{idPacking}/{ano}/{mes}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaOrdensDeProducaoMes(string sessionId, string idPacking, string ano, string mes);

        /// <summary>
        /// Uses the singular /OrdemDeProducao prefix, which keeps this lookup out of the
        /// /OrdensDeProducao routes above.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/OrdemDeProducao/{sessionId}/{idOrdem}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaOrdemDeProducao(string sessionId, string idOrdem);

        /// <summary>
        /// Follows the same body-based deletion as ExcluiEmbaladeiras, under its own top-level
        /// literal.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/ExcluiOrdensDeProducao/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiOrdensDeProducao(string sessionId, Stream inputStream);

        #endregion 

        #region Entrada de matéria prima

        /// <summary>
        /// Save and deletion of entries share the /EntradaDeMateriaPrima prefix and both read their
        /// data from the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/EntradaDeMateriaPrima/SalvaEntrada/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaEntrada(string sessionId, Stream inputStream);

        /// <summary>
        /// There is no GET route for entries in this contract, so reading them back goes through
        /// some other operation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/EntradaDeMateriaPrima/ExcluiEntrada/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiEntrada(string sessionId, Stream inputStream);

        #endregion Entrada de matéria prima

        #region Ficha Técnica

        /// <summary>
        /// Saves a Ficha Técnica whose content is read from the raw body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/FichasTecnicas/SalvaFicha/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaFichaTecnica(string sessionId, Stream inputStream);

        /// <summary>
        /// Has only two segments after the root, so it cannot be confused with the three- and
        /// four-segment FichasTecnicas routes below.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/FichasTecnicas/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaFichasTecnicas(string sessionId);

        /// <summary>
        /// idProduto arrives as a string path segment and selects the fichas linked to that
        /// product.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/FichasTecnicas/FichasPeloProduto/{sessionId}/{idProduto}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaFichasTecnicasPeloProduto(string sessionId, string idProduto);

        /// <summary>
        /// Filters by production order; idOrdem here is the same kind of path string as in
        /// ConsultaOrdemDeProducao.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/FichasTecnicas/FichasDaOrdem/{sessionId}/{idOrdem}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaFichasTecnicasDaOrdem(string sessionId, string idOrdem);

        /// <summary>
        /// Single lookup by id under the Ficha literal.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/FichasTecnicas/Ficha/{sessionId}/{idFicha}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaFichaTecnica(string sessionId, string idFicha);

        /// <summary>
        /// descricao travels in the path, so clients must URL-encode it; a raw '/' would add a
        /// segment and the request would no longer match this template.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/FichasTecnicas/FichaPelaDescricao/{sessionId}/{descricao}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaFichaTecnicaPelaDescricao(string sessionId, string descricao);

        /// <summary>
        /// Batch deletion of fichas through the body, as with the other Exclui routes.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/FichasTecnicas/ExcluiFichas/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO ExcluiFichasTecnicas(string sessionId, Stream inputStream);

        #endregion

        #region Pallets da Producao

        /// <summary>
        /// The plural and singular save routes below differ only in their literal segment, and both
        /// take the body as a Stream; the contract does not show how their payloads differ.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/RegistroDaProducao/SalvaPalletsDaProducao/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaPalletsDaProducao(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/RegistroDaProducao/SalvaPalletDaProducao/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaPalletDaProducao(string sessionId, Stream inputStream);

        /// <summary>
        /// The order id is the last segment, and the sibling lookup for one pallet uses its own
        /// ConsultaPalletDaProducao literal and four segments.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/RegistroDaProducao/{sessionId}/{idOrdem}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ListaPalletsDaProducao(string sessionId, string idOrdem);

        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/RegistroDaProducao/ConsultaPalletDaProducao/{sessionId}/{idPallet}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaPalletDaProducao(string sessionId, string idPallet);

        /// <summary>
        /// numeroDeIds is a string segment, so a non-numeric or negative count reaches the
        /// implementation unchanged and must be rejected there.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/RegistroDaProducao/GeraIdsDeNovasCaixas/{sessionId}/{numeroDeIds}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO GeraIdsDeNovasCaixas(string sessionId, string numeroDeIds);

        /// <summary>
        /// Removes caixas from pallets according to the body, without deleting the pallets
        /// themselves, which DeletaPalletsDaProducao does.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/RegistroDaProducao/RemoveCaixas/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO RemoveCaixasDosPallets(string sessionId, Stream inputStream);

        /// <summary>
        /// Pallet deletion follows the same body-based POST pattern as the other removals.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/RegistroDaProducao/DeletaPalletsDaProducao/{sessionId}",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        ApiResponseDTO DeletaPalletsDaProducao(string sessionId, Stream inputStream);

        #endregion

        #region Expedicoes

        /// <summary>
        /// Save and both lookups share the /Expedicoes prefix; the literal segment picks the
        /// operation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Expedicoes/SalvaExpedicao/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaExpedicao(string sessionId, Stream inputStream);

        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/Expedicoes/ConsultaExpedicao/{sessionId}/{idExpedicao}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaExpedicao(string sessionId, string idExpedicao);

        /// <summary>
        /// Takes the same idExpedicao as ConsultaExpedicao but returns the Nota de Remessa view of
        /// that expedição.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/Expedicoes/NotaDeRemessa/{sessionId}/{idExpedicao}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaNotaDeRemessaDeUva(string sessionId, string idExpedicao);

        #endregion

        #region Descartes

        /// <summary>
        /// A three-segment GET keyed by the order; saving uses the SalvaDescartes literal in the
        /// same position with POST.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/Descartes/{sessionId}/{idOrdem}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO ConsultaDescartes(string sessionId, string idOrdem);

        /// <summary>
        /// Saves the descartes described in the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Descartes/SalvaDescartes/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaDescartes(string sessionId, Stream inputStream);

        #endregion 

        #region Notas Fiscais

        /// <summary>
        /// Only saving is exposed for Notas Fiscais de Saída in this contract.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/NotasFiscaisDeSaida/SalvaNota/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaNota(string sessionId, Stream inputStream);

        #endregion

        #region "entrega"

        /// <summary>
        /// The save route and the GET list below both have three segments; the HTTP method and the
        /// literal segment keep them apart.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Confirmacoes/SalvaConfirmacoesDeEntrega/{sessionId}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO SalvaConfirmacoesDeEntrega(string sessionId, Stream inputStream);

        /// <summary>
        /// Lists confirmations for one order whose id is the final path segment.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/Confirmacoes/{sessionId}/{idOrdem}",
            ResponseFormat = WebMessageFormat.Json)]
        ApiResponseDTO  ListaConfirmacoesDeEntrega(string sessionId, string idOrdem);

        #endregion

    }
}
