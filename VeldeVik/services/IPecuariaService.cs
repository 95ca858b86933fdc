/*
 * Declares a SOAP-style WCF contract for Pecuaria with typed parameters and DTO results instead of
 * stream bodies and URI templates. It covers transfers, animal counts, Movimentos de Rebanho and
 * their links to supplier and outgoing notes, per-animal movements, locais, raças, animals, local
 * performance, consumo de rações deletion, and Pesagens e Vacinações. Every operation takes
 * sessionId as its first argument.
 */
using DataTransfer.DTO;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace VeldeVik.services
{
    /// <summary>
    /// Without WebInvoke attributes, routing and serialization come from the binding and the
    /// DataContract serializer, so ids arrive as typed int and DateTime values.
    /// </summary>
    [ServiceContract()]
    public interface IPecuariaService
    {
        #region Transferência de animais

        /// <summary>
        /// Returns the transfer DTO directly instead of wrapping it in ApiResponseDTO.
        /// </summary>
        [OperationContract()]
        TransferenciaDeAnimaisDTO ConsultaTransferenciaDeAnimais(string sessionId, int idTransferencia);

        #endregion Transferência de animais

        #region Consultas

        /// <summary>
        /// The parameters run (idLocal, data), while ConsultaContagemDeAnimais takes (data,
        /// idLocal), so callers must follow each signature's own order.
        /// </summary>
        [OperationContract()]
        int ConsultaNumeroDeAnimaisNoLocal(string sessionId, int idLocal, DateTime data);

        #endregion Consultas

        #region Movimentos de animal

        /// <summary>
        /// Each list returns the nested MovimentosDeRebanhoDTO.Movimento type, so all three share
        /// one item shape.
        /// </summary>
        [OperationContract()]
        List<MovimentosDeRebanhoDTO.Movimento> ListaMovimentosDeRebanhoVinculadosANotaDeFornecedor(string sessionId, int idNotaDeFornecedor);

        [OperationContract()]
        List<MovimentosDeRebanhoDTO.Movimento> ListaMovimentosDeRebanhoVinculadosANotaDeSaida(string sessionId, int idNotaDeSaida);

        /// <summary>
        /// natureza is a plain string, and the contract does not constrain its values.
        /// </summary>
        [OperationContract()]
        List<MovimentosDeRebanhoDTO.Movimento> ListaMovimentosDeRebanhoPorNaturezaEPeriodo(string sessionId, String natureza, DateTime dataInicial, DateTime dataFinal);

        /// <summary>
        /// The link operations return void but are not one-way, so the caller still waits for the
        /// reply and receives any fault.
        /// </summary>
        [OperationContract()]
        void VinculaMovimentoDeRebanhoANotaDeFornecedor(string sessionId, int idMovimento, int idNotaDeFornecedor);

        [OperationContract()]
        void VinculaMovimentoDeRebanhoANotaDeSaida(string sessionId, int idMovimento, int idNotaDeSaida);

        /// <summary>
        /// Unlinking needs only idMovimento, so the contract identifies a movement's supplier-note
        /// link by the movement alone.
        /// </summary>
        [OperationContract()]
        void DesvinculaMovimentoDeRebanhoDeNotaDeFornecedor(string sessionId, int idMovimento);

        [OperationContract()]
        void DesvinculaMovimentoDeRebanhoDeNotaDeSaida(string sessionId, int idMovimento);

        #endregion Movimentos

        #region Movimentos de Animal

        /// <summary>
        /// Keyed by the internal animal id; the next operation reaches the same DTO through the
        /// animal's code.
        /// </summary>
        [OperationContract()]
        MovimentosDeAnimalDTO ConsultaMovimentosDeAnimal(string sessionId, int idAnimal);

        [OperationContract()]
        MovimentosDeAnimalDTO ConsultaMovimentosDeAnimalPeloCodigo(string sessionId, string codigo);

        /// <summary>
        /// Takes both the animal id and the movement id, so a movement is removed within the
        /// context of one animal.
        /// </summary>
        [OperationContract()]
        void ExcluiMovimentoDeAnimal(string sessionId, int idAnimal, int idMovimento);

        #endregion Movimentos de Animal

        #region Locais de Pecuaria

        [OperationContract()]
        List<LocalDePecuariaDTO> ListaLocaisDePecuaria(string sessionId);

        [OperationContract()]
        LocalDePecuariaDTO ConsultaLocalDePecuaria(string sessionId, int idLocalDePecuaria);

        /// <summary>
        /// Returns the saved LocalDePecuariaDTO rather than just an identifier, unlike SalvaAnimal.
        /// </summary>
        [OperationContract()]
        LocalDePecuariaDTO SalvaLocalDePecuaria(string sessionId, LocalDePecuariaDTO localDTO);

        [OperationContract()]
        void ExcluiLocalDePecuaria(string sessionId, int idLocal);

        #endregion Locais de Pecuaria

        #region Raças Animais

        [OperationContract()]
        List<RacaAnimalDTO> ListaRacasAnimais(string sessionId);

        [OperationContract()]
        RacaAnimalDTO ConsultaRacaAnimal(string sessionId, int idRaca);

        /// <summary>
        /// Returns the saved RacaAnimalDTO.
        /// </summary>
        [OperationContract()]
        RacaAnimalDTO SalvaRacaAnimal(string sessionId, RacaAnimalDTO raca);

        [OperationContract()]
        void ExcluiRacaAnimal(string sessionId, int idRaca);

        #endregion Raças Animais

        #region Animais

        /// <summary>
        /// Salva animal de rebanho
        /// </summary>
        /// <param name="sessionId">sessionId</param>
        /// <param name="animalDTO">AnimalDTO UrlDocumento, CodigoQRCode, CodigoNaEmpresa, CodigoDaOrigem, Nascimento, Sexo, Raca, Nome, Pai, Mae, Peso, Escore, Gestante, FimDeGestacao, Apto, Ativo, IdQrCode, DataDaComposicao, NumeroDePartos, PartosEmAnosAnteriores, PartosEmAnosAnterioresAUltimaComposicao</param>
        /// <returns>idenfificador</returns>
        [OperationContract()]
        IdentificadorDTO SalvaAnimal(string sessionId, AnimalDTO animalDTO);

        #endregion Animais

        #region Desempenho Por Local

        /// <summary>
        /// Takes a FiltroDesempenhoPorLocalDTO and returns one aggregate DTO, not a list.
        /// </summary>
        [OperationContract()]
        DesempenhoPorLocalDTO ListaDesempenhoPorLocal(string sessionId, FiltroDesempenhoPorLocalDTO filtro);

        #endregion Desempenho Por Local

        #region Contagem de Animais

        [OperationContract()]
        ContagemDeAnimaisDaPecuariaDTO ConsultaContagemDeAnimais(string sessionId, DateTime data, int idLocal);

        #endregion

        /// <summary>
        /// Accepts any number of consumption ids in one call; the serializer sends the IEnumerable
        /// as a collection.
        /// </summary>
        [OperationContract()]
        void ExcluiConsumosDeRacoes(string sessionId, IEnumerable<int> idsConsumos);


        #region Pesagens e Vacinacoes
        
        /// <summary>
        /// Filters with FiltroDePesagensVacinacoesDTO and returns a container DTO.
        /// </summary>
        [OperationContract()]
        PesagensVacinacoesDTO ListaPesagensVacinacoes(string sessionId, FiltroDePesagensVacinacoesDTO filtro);

        [OperationContract()]
        PesagemVacinacaoDTO ConsultaPesagemVacinacao(string sessionId, int idPesagemVacinacao);

        /// <summary>
        /// Returns only an IdentificadorDTO, like SalvaAnimal.
        /// </summary>
        [OperationContract()]
        IdentificadorDTO SalvaPesagemVacinacao(string sessionId, PesagemVacinacaoDTO pesagemVacinacaoDTO);

        [OperationContract()]
        void ExcluiPesagemVacinacao(string sessionId, int idPesagemVacinacao);

        /// <summary>
        /// Supplies the insumos that can be used in a pesagem/vacinação.
        /// </summary>
        [OperationContract()]
        List<InsumoPesagemVacinacaoDTO> ListaInsumosParaPesagemVacinacao(string sessionId);
        #endregion
    }
}
