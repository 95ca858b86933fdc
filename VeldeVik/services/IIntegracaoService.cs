/*
 * Declares the SOAP-style WCF contract that configures and monitors the fleet integration and
 * records data imports and exports. Every operation takes a session id first, and unlike the REST
 * contracts, dates here are typed DateTime values rather than path strings. Fleet reads can be
 * listed by period or started at once with RealizaLeituraImediataFrotas, and their exceptions can
 * be listed and then reprocessed by id.
 */
using DataTransfer.DTO;
using DataTransfer.Proxy;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace VeldeVik.services
{
    [ServiceContract]
    public interface IIntegracaoService
    {
        [OperationContract]
        ParametrosDeIntegracaoFrotasDTO ConsultaParametrosDeIntegracaoFrotas(string sessionId);

        /// <summary>
        /// Named for JMK, but it takes the same ParametrosDeIntegracaoFrotasDTO that
        /// ConsultaParametrosDeIntegracaoFrotas returns, so what one returns the other accepts.
        /// </summary>
        [OperationContract]
        void SalvaParametrosDeIntegracaoJMK(string sessionId, ParametrosDeIntegracaoFrotasDTO parametros);

        /// <summary>
        /// Receives only the nested Origem type, not the whole parameter set.
        /// </summary>
        [OperationContract]
        void TestaConexaoComBancoDeDadosDeOrigem(string sessionId, ParametrosDeIntegracaoFrotasDTO.Origem origem);

        [OperationContract]
        List<RegraDeContabilizacaoDeComprasJMKDTO> ListaRegrasDeContabilizacaoDeCompraJMK(string sessionId);

        [OperationContract]
        List<LeituraFrotasProxy> ListaLeiturasFrotas(string sessionId, DateTime dataInicial, DateTime dataFinal);

        [OperationContract]
        int RealizaLeituraImediataFrotas(string sessionId);

        [OperationContract]
        List<ExcecaoFrotasProxy> ListaExcecoesFrotas(string sessionId);

        [OperationContract]
        void ReprocessaExcecoesFrotas(string sessionId, IEnumerable<int> idsExcecoes);

        #region "Exportação E Importação"

        [OperationContract]
        ArvoreDeImportacoesDeDadosDTO ListaArvoreDeImportacoesDeDados(string sessionId);

        /// <summary>
        /// Imports and exports are listed by a type string, a year and a month; the export listing
        /// also takes a business unit id.
        /// </summary>
        [OperationContract]
        ImportacoesDeDadosDTO ListaImportacoesDeDados(string sessionId, string tipo, int ano, int mes);

        [OperationContract]
        ImportacaoDeDadosDTO ConsultaImportacaoDeDados(string sessionId, int idImportacao);

        [OperationContract]
        int SalvaImportacaoDeDados(string sessionId, ImportacaoDeDadosDTO importacaoDTO);

        [OperationContract]
        ArvoreDeExportacoesDeDadosDTO ListaArvoreDeExportacoesDeDados(string sessionId);

        [OperationContract]
        ExportacoesDeDadosDTO ListaExportacoesDeDados(string sessionId, string tipo, int ano, int mes, int idUnidadeDeNegocio);

        [OperationContract]
        ExportacaoDeDadosDTO ConsultaExportacaoDeDados(string sessionId, int idExportacao);

        [OperationContract]
        ExportacaoDeDadosDTO ExportaPagamentos(string sessionId, ParametrosDeExportacaoDeDadosDTO parametros);

        [OperationContract]
        ExportacaoDeDadosDTO ExportaRecebimentos(string sessionId, ParametrosDeExportacaoDeDadosDTO parametros);

        #endregion "Exportação E Importação"
    }
}
