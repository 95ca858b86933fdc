/*
 * Declares a WCF contract for IRPF operations: ContaIRPF accounts, Lancamento records, reports
 * built from Filtro DTOs, initial balances, exports, year-end closings keyed by ano and idEmpresa,
 * contabilistas and the LCDPR. Every operation takes sessionId first. The report operations each
 * take a single filter DTO, so new criteria change that DTO rather than the operation signature.
 * None sets IsOneWay, so each void operation still returns a reply or a fault.
 */
using System.Collections.Generic;
using System.ServiceModel;
using DataTransfer.DTO;

namespace VeldeVik.services
{
    [ServiceContract]
    public interface IIRPFService
    {
        /// <summary>
        /// This returns a byte array rather than a DTO like the neighbouring operations.
        /// </summary>
        [OperationContract]
        byte[] AlteraSituacaoDeContaIRPF(string sessionId, int idContaContabil, bool isAtiva);

        [OperationContract]
        ContaIRPFDTO SalvaContaIRPF(string sessionId, ContaIRPFDTO contaDTO);

        [OperationContract]
        void ExcluiContaIRPF(string sessionId, int idConta);

        [OperationContract]
        List<ContaIRPFDTO> ListaContasIRPF(string sessionId);

        [OperationContract]
        ContaIRPFDTO ConsultaContaPeloCodigoReduzido(string sessionId, int codigoReduzido);

        /// <summary>
        /// The import takes only sessionId, so everything it needs must come from server-side
        /// state.
        /// </summary>
        [OperationContract]
        void ImportaPlanoDeContasGerencial(string sessionId);

        [OperationContract]
        LancamentoIRPFDTO ConsultaLancamento(string sessionId, int idLancamento);

        [OperationContract]
        LancamentoIRPFDTO SalvaLancamento(string sessionId, LancamentoIRPFDTO lancamentoDTO);

        [OperationContract]
        void ExcluiLancamento(string sessionId, int idLancamento);

        /// <summary>
        /// This and the next three report operations each take one filter DTO and return a matching
        /// result DTO.
        /// </summary>
        [OperationContract]
        DemonstrativoDeResultadoIRPFDTO GeraDemonstrativoDeResultadoParaIRPF(string sessionId, FiltroDoDemonstrativoDeResultadoIRPFDTO filtro);

        [OperationContract]
        RazaoIRPFDTO ConsultaRazaoParaIRPF(string sessionId, FiltroDoRazaoIRPFDTO filtro);

        [OperationContract]
        LivroRazaoIRPFDTO ConsultaLivroRazaoParaIRPF(string sessionId, FiltroDoLivroRazaoIRPFDTO filtro);

        [OperationContract]
        LivroDiarioIRPFDTO ConsultaLivroDiarioParaIRPF(string sessionId, FiltroDoLivroDiarioIRPFDTO filtro);

        /// <summary>
        /// The container returned per idEmpresa is the same type that SalvaSaldosIniciaisIRPF
        /// takes, so a client can load it, edit it and resubmit it whole.
        /// </summary>
        [OperationContract]
        SaldosIniciaisIRPFContainerDTO ListaSaldosIniciaisIRPF(string sessionId, int idEmpresa);

        [OperationContract]
        void SalvaSaldosIniciaisIRPF(string sessionId, SaldosIniciaisIRPFContainerDTO container);

        /// <summary>
        /// DateTime is fully qualified because this file has no using System.
        /// </summary>
        [OperationContract]
        void GeraLancamentosRetroativos(string sessionId, System.DateTime dataInicial);

        /// <summary>
        /// Both date bounds are nullable, unlike the DateTime parameters elsewhere in these
        /// contracts, so null is a valid value on the wire for either one.
        /// </summary>
        [OperationContract]
        ConciliacaoFinanceiroIRPFDTO ConsultaConciliacaoFinanceiroIRPF(string sessionId, IEnumerable<int> idsContasCorrentes, System.DateTime? dataInicial, System.DateTime? dataFinal);

        [OperationContract]
        ExportacoesIRPFDTO ListaExportacoesIRPF(string sessionId, int idEmpresa);

        /// <summary>
        /// This takes and returns an ExportacaoIRPFDTO, so the result can carry values set while
        /// exporting.
        /// </summary>
        [OperationContract]
        ExportacaoIRPFDTO ExportaLancamentos(string sessionId, ExportacaoIRPFDTO exportacao);

        [OperationContract]
        ExportacaoIRPFDTO ConsultaUltimaExportacao(string sessionId, int idEmpresa);

        [OperationContract]
        ExportacaoIRPFDTO SalvaExportacaoIRPF(string sessionId, ExportacaoIRPFDTO exportacao);

        /// <summary>
        /// This takes a List&lt;int&gt; where similar batch operations take IEnumerable&lt;int&gt;.
        /// Both are sent as arrays.
        /// </summary>
        [OperationContract]
        void ExcluiExportacoesIRPF(string sessionId, List<int> idsExportacoes);

        [OperationContract]
        List<EncerramentoDeExercicioIRPFDTO> ListaEncerramentosDeExercicio(string sessionId, int ano);

        /// <summary>
        /// These closing operations and ReverteEncerramentoDeExercicio all identify the closing by
        /// the pair ano and idEmpresa.
        /// </summary>
        [OperationContract]
        LancamentoIRPFDTO ConsultaLancamentoParaEncerramentoDeExercicio(string sessionId, int ano, int idEmpresa);

        [OperationContract]
        LancamentoIRPFDTO ConsultaLancamentoDeEncerramentoDeExercicio(string sessionId, int ano, int idEmpresa);

        [OperationContract]
        void ReverteEncerramentoDeExercicio(string sessionId, int ano, int idEmpresa);

        [OperationContract]
        List<ContabilistaDTO> ListaContabilistas(string sessionId);

        [OperationContract]
        ContabilistaDTO ConsultaContabilista(string sessionId, int idContabilista);

        [OperationContract]
        IdentificadorDTO SalvaContabilista(string sessionId, ContabilistaDTO contabilistaDTO);

        [OperationContract]
        void ExcluiContabilista(string sessionId, int idContabilista);

        [OperationContract]
        LCDPRDTO ConsultaLCDPR(string sessionId, FiltroDoLCDPRDTO filtro);

        /// <summary>
        /// Both LCDPR updates take a batch of lancamento ids plus a single target value.
        /// </summary>
        [OperationContract]
        void VinculaLancamentosDoLCDPRaClienteFornecedor(string sessionId, IEnumerable<int> idsLancamentos, int idClienteFornecedor);

        [OperationContract]
        void AtribuiTipoDeDocumentoALancamentosDoLCDPR(string sessionId, IEnumerable<int> idsLancamentos, int codigoDoTipoDeDocumento);
    }
}
