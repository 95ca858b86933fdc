/*
 * Declares a WCF contract for grain operations whose parameters and results are typed DTOs,
 * proxies, domain entities and view rows rather than raw streams. Every operation takes sessionId
 * as its first argument. No operation sets IsOneWay, so void operations are still request-reply:
 * the caller waits for completion and receives any fault. Domain types such as Romaneio and the
 * View classes travel on the wire directly, so changing those classes changes this contract.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using DataTransfer.DTO;
using DataTransfer.Proxy;
using Domain.entity;
using Domain.view;

namespace VeldeVik.services
{
    /// <summary>
    /// WCF rejects overloaded methods in one contract unless OperationContract sets Name, so each
    /// method name here must stay unique.
    /// </summary>
    [ServiceContract]
    public interface IGraosService
    {
        /// <summary>
        /// This is one of two forms of the same listing, one returning proxies and one returning
        /// DTOs. Their distinct names are what let both live in the contract.
        /// </summary>
        [OperationContract]
        List<TabelaDeClassificacaoDeGraosProxy> ListaTabelasDeClassificacaoProxy(string sessionId);

        [OperationContract]
        List<TabelaDeClassificacaoDeGraosDTO> ListaTabelasDeClassificacaoDTO(string sessionId);

        [OperationContract]
        TabelaDeClassificacaoDeGraosDTO ConsultaTabelaDeClassificacao(string sessionId, int idTabela);

        [OperationContract]
        IdentificadorDTO SalvaTabelaDeClassificacao(string sessionId, TabelaDeClassificacaoDeGraosDTO tabela);

        [OperationContract]
        void ExcluiTabelaDeClassificacao(string sessionId, int idTabela);

        /// <summary>
        /// This returns the Romaneio domain entity itself, while ConsultaRomaneioDeEntrada returns
        /// a DTO looked up by idRomaneio.
        /// </summary>
        [OperationContract]
        Romaneio ConsultaRomaneio(string sessionId, int id);

        [OperationContract]
        RomaneioDeEntradaDTO ConsultaRomaneioDeEntrada(string sessionId, int idRomaneio);

        [OperationContract]
        IdentificadorDTO SalvaRomaneio(string sessionId, Romaneio romaneio);

        /// <summary>
        /// This batch save returns nothing, so the caller learns of failure only through a fault.
        /// </summary>
        [OperationContract]
        void SalvaRomaneiosDeEntrada(string sessionId, IEnumerable<RomaneioDeEntradaDTO> romaneios);

        [OperationContract]
        List<string> ListaLocaisDeDestinoDosRomaneios(string sessionId);

        [OperationContract]
        ArvoreDeCargasDTO ConsultaArvoreDeCargas(string sessionId);

        [OperationContract]
        RomaneiosDTO ListaCargasPorAnoSafraProduto(string sessionId, int idAnoAgricola, string safra, int idCultura);

        /// <summary>
        /// Declared as IEnumerable, so an implementation that returns a deferred query is
        /// enumerated only while the reply is serialized, after the method has returned.
        /// </summary>
        [OperationContract]
        IEnumerable<RomaneioAgrariaDTO> ConsultaIdsDeRomaneiosAgraria(string sessionId, IEnumerable<RomaneioAgrariaDTO> romaneios);

        [OperationContract]
        List<MotoristaDTO> ListaMotoristas(string sessionId);

        [OperationContract]
        IEnumerable<ViewMovimentacaoDeGraos> ListaMovimentacaoDeGraos(string sessionId, int idAnoAgricola, string safra);

        [OperationContract]
        List<ViewDescontoPorCarga> ListaDescontosPorCarga(string sessionId, int idCultura, int idAnoAgricola);

        [OperationContract]
        EvolucaoDeColheitaDTO MontaRelatorioDeEvolucaoDeColheita(string sessionId, int idAnoAgricola, string safra);

        /// <summary>
        /// Each IEnumerable&lt;int&gt; goes over the wire as an array, and a null list and an empty
        /// list are distinct values there.
        /// </summary>
        [OperationContract]
        PainelDaRecepcaoDeGraosDTO MontaPainelDaRecepcaoDeGraos(string sessionId, DateTime dataInicial, DateTime dataFinal, IEnumerable<int> idsItensDeEstoque, IEnumerable<int> idsLocaisDeArmazenagem);

        [OperationContract]
        List<DeterminacaoDeUmidadeDTO> ListaDeterminacoesDeUmidade(string sessionId, DateTime dataInicial, DateTime dataFinal);

        [OperationContract]
        List<DeterminacaoDeUmidadeDTO> ListaDeterminacoesDeUmidadeSemVinculo(string sessionId, string nomeDoProduto);

        [OperationContract]
        DeterminacaoDeUmidadeDTO ConsultaDeterminacaoDeUmidade(string sessionId, int idDeterminacao);

        [OperationContract]
        IdentificadorDTO SalvaDeterminacaoDeUmidade(string sessionId, DeterminacaoDeUmidadeDTO determinacao);

        /// <summary>
        /// Unlike the single SalvaDeterminacaoDeUmidade, which returns an IdentificadorDTO, this
        /// returns the DTO sequence itself.
        /// </summary>
        [OperationContract]
        IEnumerable<DeterminacaoDeUmidadeDTO> SalvaDeterminacoesDeUmidade(string sessionId, IEnumerable<DeterminacaoDeUmidadeDTO> determinacoes);

        /// <summary>
        /// The exact casing of this name is part of the contract that clients call.
        /// </summary>
        [OperationContract]
        void ExcluiDeterminacaodeUmidade(string sessionId, int idDeterminacao);

        [OperationContract]
        CustosDeArmazenagemTree CarregaArvoreDeCustosDeArmazenagem(string sessionId);

        /// <summary>
        /// These three operations each take a batch of custo ids and return nothing.
        /// </summary>
        [OperationContract]
        void ZeraQuebrasTecnicas(string sessionId, IEnumerable<int> idsCustos);

        [OperationContract]
        void ExcluiCustosDeArmazenagem(string sessionId, IEnumerable<int> idsCustos);

        [OperationContract]
        void ExcluiQuebrasTecnicas(string sessionId, IEnumerable<int> idsCustos);

        /// <summary>
        /// Both sem-vínculo listings are filtered by idCultura and return the same container type.
        /// </summary>
        [OperationContract]
        ClassificacoesDeProdutosDTO ListaClassificacoesDeProdutosSemVinculo(string sessionId, int idCultura);

        [OperationContract]
        ClassificacoesDeProdutosDTO ListaClassificacoesDeExpedicaoDeProdutosSemVinculo(string sessionId, int idCultura);

        [OperationContract]
        ClassificacaoDeProdutoDTO ConsultaClassificacaoDeProduto(string sessionId, int idClassificacao);

        [OperationContract]
        void ExcluiClassificacoesDeProdutos(string sessionId, IEnumerable<int> idsClassificacoes);

        [OperationContract]
        ProducaoPorTipoDTO ConsultaProducaoPorTipo(string sessionId, FiltroDeProducaoPorTipoDTO filtro);
    }
}
