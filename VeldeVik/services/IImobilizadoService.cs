/*
 * Declares the SOAP-style WCF contract for fixed assets: asset categories, asset items and their
 * hour meter or odometer, maintenance summaries and details, depreciation posting and settings,
 * and rural properties. Every operation takes a session id as its first argument, ahead of its own
 * data. No WebInvoke attribute appears here, so none of these calls has a REST route; the endpoint
 * binding decides how they are reached. The category operations exchange domain entities, while
 * the rest exchange DTOs, so both kinds of type pass through the WCF serializer.
 */
using DataTransfer.DTO;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace VeldeVik.services
{
    [ServiceContract]
    public interface IImobilizadoService
    {
        /// <summary>
        /// Returns domain entities directly, so any change to that entity's shape also changes this
        /// contract; ListaCategoriasDeImobilizadoDTO returns DTOs instead.
        /// </summary>
        [OperationContract]
        IEnumerable<Domain.entity.CategoriaDeImobilizado> ListaCategoriasDeImobilizado(string sessionId);

        [OperationContract]
        IEnumerable<CategoriaDeImobilizadoDTO> ListaCategoriasDeImobilizadoDTO(string sessionId);

        [OperationContract]
        Domain.entity.CategoriaDeImobilizado ConsultaCategoriaDeImobilizado(string sessionId, int idCategoria);

        /// <summary>
        /// Takes and returns the entity itself, whereas SalvaItemDeImobilizado and SalvaImovelRural
        /// return an IdentificadorDTO.
        /// </summary>
        [OperationContract]
        Domain.entity.CategoriaDeImobilizado SalvaCategoriaDeImobilizado(string sessionId, Domain.entity.CategoriaDeImobilizado categoria);

        [OperationContract]
        void ExcluiCategoriaDeImobilizado(string sessionId, Domain.entity.CategoriaDeImobilizado categoria);

        [OperationContract]
        List<ItemDeImobilizadoDTO> ListaItensDeImobilizado(string sessionId, bool incluirAtivos, bool incluirInativos);

        [OperationContract]
        List<ItemDeImobilizadoDTO> ListaItensQueConsomemCombustivel(string sessionId);

        /// <summary>
        /// Unlike the other item listings, this one is scoped by an empresa id passed alongside the
        /// session id.
        /// </summary>
        [OperationContract]
        List<ItemDeImobilizadoDTO> ListaItensDeImobilizadoQueNaoPossuemComponentes(string sessionId, int idEmpresa);

        [OperationContract]
        ItemDeImobilizadoDTO ConsultaItemDeImobilizado(string sessionId, int idItem);

        [OperationContract]
        IdentificadorDTO SalvaItemDeImobilizado(string sessionId, ItemDeImobilizadoDTO itemDTO);

        [OperationContract]
        void ZeraHorimetroOdometro(string sessionId, int idItemDeImobilizado, DateTime dataDeReferencia);

        [OperationContract]
        SinteseDasManutencoesDoAtivoFixoDTO ConsultaSinteseDasManutencoesDoAtivoFixo(string sessionId, FiltroSinteseDasManutencoesDoAtivoFixoDTO filtro);

        [OperationContract]
        DetalhesDasManutencoesDoAtivoFixoDTO ConsultaDetalhesDasManutencoesDoAtivoFixo(string sessionId, int idItemDeImobilizado, BasicPeriodoDTO periodo, int idAnoAgricola);

        [OperationContract]
        ImobilizadoPorUnidadeDeNegocioDTO MontaRelatorioDoImobilizadoPorUnidadeDeNegocio(string sessionId, IEnumerable<int> idsEmpresas, IEnumerable<int> idsUnidadesDeNegocio);

        [OperationContract]
        void ContabilizaDepreciacoes(string sessionId, ContabilizacaoDeDepreciacoesDTO contabilizacao);

        /// <summary>
        /// Both filters are nullable, so a caller may send the agricultural year id or the
        /// reference date as null alongside the item ids.
        /// </summary>
        [OperationContract]
        void ExcluiContabilizacaoDeDepreciacoes(string sessionId, int? idAnoAgricola, DateTime? dataDeReferencia, IEnumerable<int> idsItensDeImobilizado);

        /// <summary>
        /// This setter and the next two each take a list of item ids with one value for the whole
        /// call; the vida útil and cost centre values are nullable, and the frequency is a string.
        /// </summary>
        [OperationContract]
        void SalvaFrequenciaDeDepreciacao(string sessionId, IEnumerable<int> idsItens, string frequencia);

        [OperationContract]
        void SalvaVidaUtil(string sessionId, IEnumerable<int> idsItens, int? vidaUtil);

        [OperationContract]
        void SalvaCentroDeCustoDepreciacao(string sessionId, IEnumerable<int> idsItens, int? idCentroDeCustoDepreciacao);

        [OperationContract]
        ImoveisRuraisDTO ListaImoveisRurais(string sessionId, FiltroDeImoveisRuraisDTO filtro);

        [OperationContract]
        ImoveisRuraisDTO ListaImoveisHabilitadosParaLancamentos(string sessionId, int idEmpresa);

        [OperationContract]
        ImovelRuralDTO ConsultaImovelRural(string sessionId, int idImovel);

        [OperationContract]
        IdentificadorDTO SalvaImovelRural(string sessionId, ImovelRuralDTO imovelDTO);

        [OperationContract]
        void ExcluiImoveisRurais(string sessionId, IEnumerable<int> idsImoveis);
    }
}
