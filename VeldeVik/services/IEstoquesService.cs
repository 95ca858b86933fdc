/*
 * Declares the stock module's typed WCF contract. Its operations carry no WebInvoke binding, so
 * parameters and results are declared types that WCF serializes itself, rather than a raw Stream
 * and a JSON wrapper. Every operation takes the session identifier first. Most operations exchange
 * DTOs, but MovimentoDeEstoque and Adiantamento from Domain.entity are passed and returned
 * directly, so those entity types must stay serializable.
 */
using Domain.entity;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using DataTransfer.DTO;
using Domain.dto;

namespace VeldeVik.services
{
    /// <summary>
    /// Every parameter and return type here crosses the wire, so changing one changes the message
    /// contract for all clients. Operation names must stay unique within the contract.
    /// </summary>
    [ServiceContract]
    public interface IEstoquesService
    {
        [OperationContract]
        List<GrupoDeEstoqueDTO> ListaGruposDeEstoque(string sessionId);
        [OperationContract]
        IdentificadorDTO SalvaGrupoDeEstoque(string sessionId, GrupoDeEstoqueDTO grupoDTO);
        [OperationContract]
        void ExcluiGrupoDeEstoque(string sessionId, int idGrupo);
        [OperationContract]
        List<ItemDeEstoqueDTO> ListaItensDeEstoque(string sessionId);
        [OperationContract]
        List<ItemDeEstoqueDTO> ListaItensDeEstoqueComPesagemHabilitada(string sessionId);
        [OperationContract]
        List<ItemDeEstoqueDTO> ListaItensDeEstoqueDoGrupo(string sessionId, int idGrupo);
        [OperationContract]
        List<ItemDeEstoqueDTO> ListaProdutos(string sessionId);
        [OperationContract]
        List<LocalDeArmazenagemDTO> ListaLocaisDeArmazenagem(string sessionId);
        [OperationContract]
        List<LocalDeArmazenagemDTO> ListaLocaisDeArmazenagemPermitidos(string sessionId);
        [OperationContract]
        IdentificadorDTO SalvaLocalDeArmazenagem(string sessionId, LocalDeArmazenagemDTO localDeArmazenagemDTO);
        /// <summary>
        /// This deletion returns a bool, whereas every other Exclui operation here returns void.
        /// </summary>
        [OperationContract]
        bool ExcluiLocalDeArmazenagem(string sessionId, int idLocal);
        /// <summary>
        /// It takes several storage-location ids but only one item id and one reference date.
        /// </summary>
        [OperationContract]
        List<SaldoEmEstoquePorLocalDTO> ListaSaldosEmEstoquePorLocal(string sessionId, IEnumerable<int> idsLocaisDeArmazenagem, int idItemDeEstoque, DateTime dataDeReferencia);
        [OperationContract]
        void SalvaImplantacaoDeEstoque(string sessionId, ImplantacaoDeEstoqueDTO implantacao);
        /// <summary>
        /// idLote is nullable, so a balance can be requested without naming a lot, while location
        /// and item are required.
        /// </summary>
        [OperationContract]
        SaldoDeEstoqueDTO ConsultaSaldoAtual(string sessionId, int idLocal, int idItem, int? idLote);
        [OperationContract]
        List<SaldoDeEstoqueDTO> ListaSaldosDeEstoqueDoItem(string sessionId, int idItem, DateTime dataReferencia);
        [OperationContract]
        RequisicaoDeMaterialDTO ConsultaRequisicaoDeMaterial(string sessionId, int idRequisicao);
        [OperationContract]
        void ExcluiRequisicaoDeMaterial(string sessionId, int idRequisicao);
        /// <summary>
        /// This removes only the listed movements of the given requisition; the requisition itself
        /// is removed by ExcluiRequisicaoDeMaterial.
        /// </summary>
        [OperationContract]
        void ExcluiMovimentosDeRequisicaoDeMaterial(string sessionId, int idRequisicao, IEnumerable<int> idsMovimentos);
        [OperationContract]
        void AprovaRequisicaoDeMaterial(string sessionId, int idRequisicao);
        [OperationContract]
        void EncerraRequisicaoDeMaterial(string sessionId, int idRequisicao);
        [OperationContract]
        void ReabreRequisicaoDeMaterial(string sessionId, int idRequisicao);
        [OperationContract]
        List<string> ListaNomesDeRequisitantes(string sessionId);
        [OperationContract]
        List<MovimentoDeEstoque> ListaRetiradasSemRequisicao(string sessionId, int idItem, int idLocal);
        [OperationContract]
        MovimentoDeEstoque ConsultaMovimentoDeEstoque(string sessionId, int id);
        /// <summary>
        /// Unlike the other saves, it takes nomeDaTela and tipoDeTransacao as plain strings
        /// alongside the movement. It returns the entity itself instead of an IdentificadorDTO.
        /// </summary>
        [OperationContract]
        MovimentoDeEstoque SalvaMovimentoDeEstoque(string sessionId, MovimentoDeEstoque movimento, string nomeDaTela, string tipoDeTransacao);
        [OperationContract]
        void ExcluiImplantacaoDeEstoque(string sessionId, int idMovimento);
        [OperationContract] 
        TransferenciaDeEstoqueDTO ConsultaTransferenciaDeEstoque(string sessionId, int idTransferencia);
        [OperationContract] 
        void ExcluiTransferenciaDeEstoque(string sessionId, int idTransferencia);
        [OperationContract]
        ArvoreDeEstoqueDTO ConsultaArvoreDeEstoque(string sessionId);
        /// <summary>
        /// The date bounds and the lot are nullable, while storage location and item are required.
        /// </summary>
        [OperationContract]
        FichaDeEstoqueDTO ConsultaFichaDeEstoque(string sessionId, 
                                                 DateTime? dataInicial, 
                                                 DateTime? dataFinal, 
                                                 int idLocalDeArmazenagem, 
                                                 int idItemDeEstoque,
                                                 int? idLote);
        /// <summary>
        /// It has exactly the same parameters and result type as ConsultaFichaDeEstoque, so a
        /// caller can switch between consulting and recalculating without reshaping the request.
        /// </summary>
        [OperationContract]
        FichaDeEstoqueDTO RecalculaFichaDeEstoque(string sessionId, 
                                                  DateTime? dataInicial, 
                                                  DateTime? dataFinal, 
                                                  int idLocalDeArmazenagem, 
                                                  int idItemDeEstoque,
                                                  int? idLote);
        [OperationContract]
        Adiantamento SalvaAdiantamento(string sessionId, Adiantamento adiantamento);
        [OperationContract] 
        List<QuebraTecnicaDTO> ListaQuebrasTecnicas(string sessionId, DateTime? dataInicial, DateTime? dataFinal);
        [OperationContract] 
        void SalvaLancamentoDeQuebrasTecnicas(string sessionId, LancamentoDeQuebrasTecnicasDTO lancamento);
        /// <summary>
        /// Several technical losses are removed in one call. The ids arrive as a List&lt;int&gt;,
        /// where other bulk operations here take IEnumerable&lt;int&gt;.
        /// </summary>
        [OperationContract] 
        void ExcluiQuebrasTecnicas(string sessionId, List<int> idsQuebrasTecnicas);
    }
}
