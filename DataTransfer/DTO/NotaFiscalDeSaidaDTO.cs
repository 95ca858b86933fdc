/*
 * Outbound invoice exchanged with the client: header ids, dates and flags, transport data, NFe
 * status and key, then items, duplicates and several free-form parts. Vehicle and trailer UF,
 * volumes, referenced notes, agricultural data and each item's IbsCbs are Newtonsoft JObject or
 * JArray values, so their shape is not fixed by this type and readers must know the expected keys.
 * DuplicataDTO is shared by the invoice and by the nested duplicate change request.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace DataTransfer.DTO
{
    /// <summary>Nota fiscal de saída como o cliente a envia e a recebe (os campos têm os nomes dos da nota).</summary>
    public class NotaFiscalDeSaidaDTO
    {
        public int Id { get; set; }
        public byte[] TimeStamp { get; set; }
        public int IdEmpresa { get; set; }
        public int? IdInscricaoEstadual { get; set; }
        public int IdCliente { get; set; }
        public int IdNaturezaDeOperacao { get; set; }
        public int? IdLocalDeEntrega { get; set; }
        public int? IdTransportadora { get; set; }
        public int? IdPedidoDeVenda { get; set; }
        public string SerieNotaFiscal { get; set; }
        /// <summary>
        /// The number is text here, while the incoming integration request uses an int.
        /// </summary>
        public string NumeroNotaFiscal { get; set; }
        public DateTime DataDeEmissao { get; set; }
        public DateTime DataDeSaida { get; set; }
        public DateTime? DataPrevistaDeEntrega { get; set; }
        /// <summary>
        /// TipoDeNotaFiscal, Finalidade and ModalidadeFrete are plain ints whose codes are not
        /// defined in this type.
        /// </summary>
        public int TipoDeNotaFiscal { get; set; }
        public int? Finalidade { get; set; }
        /// <summary>
        /// Named like a flag but typed int?, so it carries a code or null rather than true or
        /// false.
        /// </summary>
        public int? IsConsumidorFinal { get; set; }
        public bool IsNotaFiscalFatura { get; set; }
        public bool IsDevolucao { get; set; }
        public bool IsDevolucaoDeAtivoImobilizado { get; set; }
        public int? ModalidadeFrete { get; set; }
        public string PlacaDoVeiculo { get; set; }
        /// <summary>
        /// A JObject rather than a sigla string, so the client can send a whole state object here.
        /// </summary>
        public JObject UnidadeDaFederacaoDoVeiculo { get; set; }
        public string PlacaDoReboque { get; set; }
        public JObject UnidadeDaFederacaoDoReboque { get; set; }
        public string InformacoesAdicionaisFisco { get; set; }
        public string InformacoesComplementares { get; set; }
        public string SituacaoNFe { get; set; }
        public string ChaveDeAcesso { get; set; }
        /// <summary>
        /// Items and duplicates have no initializer, so they stay null until set or deserialized.
        /// </summary>
        public List<ItemDTO> Itens { get; set; }
        public List<DuplicataDTO> Duplicatas { get; set; }
        public JArray Volumes { get; set; }
        public JArray NotasReferenciadas { get; set; }
        public JObject DadosAgropecuarios { get; set; }
        /// <summary>Pedido de alteração de vencimentos ou valores das duplicatas (vai para aprovação).</summary>
        public AlteracaoDeDuplicatasDTO AlteracaoDeDuplicatas { get; set; }

        public class ItemDTO
        {
            public int Id { get; set; }
            public int? IdItem { get; set; }
            public int? IdUnidadeDeMedida { get; set; }
            public int? IdLocalDeArmazenagem { get; set; }
            public int? IdLote { get; set; }
            public int? IdLavouraDeOrigem { get; set; }
            public string Especificacoes { get; set; }
            public string InformacoesAdicionais { get; set; }
            public string CodigoBeneficioFiscalUF { get; set; }
            /// <summary>
            /// CFOP as a nullable int, so an item can be sent without one.
            /// </summary>
            public int? CfopSaida { get; set; }
            /// <summary>
            /// Commercial quantity and price; the taxable pair sits in QuantidadeTributavel and
            /// ValorUnitarioDeTributacao, and nothing here multiplies either pair into ValorTotal.
            /// </summary>
            public decimal Quantidade { get; set; }
            public decimal ValorUnitario { get; set; }
            public decimal ValorTotal { get; set; }
            public decimal QuantidadeTributavel { get; set; }
            public decimal ValorUnitarioDeTributacao { get; set; }
            public decimal ValorFrete { get; set; }
            public decimal ValorSeguro { get; set; }
            public decimal ValorDesconto { get; set; }
            public decimal ValorOutrasDespesas { get; set; }
            public decimal ValorDosTributos { get; set; }
            /// <summary>
            /// ValorLiquido is stored, not derived from the total, freight, insurance, discount and
            /// other-expense fields.
            /// </summary>
            public decimal ValorLiquido { get; set; }
            /// <summary>
            /// Each ICMS base, rate and amount is stored as sent; no amount is computed from base
            /// times rate here.
            /// </summary>
            public decimal ValorBcIcms { get; set; }
            public decimal AliquotaIcms { get; set; }
            public decimal ValorIcms { get; set; }
            public decimal ValorIcmsDevido { get; set; }
            public decimal PercReducaoBcIcms { get; set; }
            public decimal ValorIcmsDesonerado { get; set; }
            /// <summary>
            /// Deferral percentage and deferred amount are both carried; neither is derived from
            /// the other in this type.
            /// </summary>
            public decimal PercDiferimentoIcms { get; set; }
            public decimal ValorIcmsDiferido { get; set; }
            public decimal ValorBcIcmsSt { get; set; }
            public decimal AliquotaIcmsSt { get; set; }
            public decimal ValorIcmsSt { get; set; }
            public decimal AliquotaIpi { get; set; }
            public decimal ValorIpi { get; set; }
            public decimal ValorBcPis { get; set; }
            public decimal AliquotaPis { get; set; }
            public decimal ValorPis { get; set; }
            public decimal ValorBcPisSt { get; set; }
            public decimal AliquotaPisSt { get; set; }
            public decimal ValorPisSt { get; set; }
            public decimal ValorBcCofins { get; set; }
            public decimal AliquotaCofins { get; set; }
            public decimal ValorCofins { get; set; }
            public decimal ValorBcCofinsSt { get; set; }
            public decimal AliquotaCofinsSt { get; set; }
            public decimal ValorCofinsSt { get; set; }
            public decimal ValorBcIcmsUfDestino { get; set; }
            public decimal AliquotaIcmsUfDestino { get; set; }
            public decimal AliquotaIcmsInterestadual { get; set; }
            public decimal ValorIcmsUfDestino { get; set; }
            /// <summary>
            /// CstIcms and Csosn are both present; nothing here enforces that only one is filled.
            /// </summary>
            public string CstIcms { get; set; }
            public string Csosn { get; set; }
            /// <summary>
            /// Modality and exemption-reason codes are nullable ints with no enumeration defined
            /// here.
            /// </summary>
            public int? ModalidadeBcIcms { get; set; }
            public int? ModalidadeBcIcmsSt { get; set; }
            public int? MotivoDesoneracaoIcms { get; set; }
            public string CstIpi { get; set; }
            public string CEnqIpi { get; set; }
            public string CstPis { get; set; }
            public string CstCofins { get; set; }
            public JObject IbsCbs { get; set; }
        }

        public class DuplicataDTO
        {
            /// <summary>
            /// Installment number as text, unlike the int NumeroParcela of purchase order
            /// installments.
            /// </summary>
            public string NumeroParcela { get; set; }
            public DateTime DataVencimento { get; set; }
            public decimal ValorPrincipal { get; set; }
            /// <summary>
            /// Principal and retentions are separate; any net amount is not computed in this type.
            /// </summary>
            public decimal ValorDasRetencoes { get; set; }
            /// <summary>Previsão de contas a receber baixada por esta duplicata.</summary>
            public int? IdPrevisao { get; set; }
            /// <summary>"Excluir" ou "Atualizar o valor".</summary>
            public string FormaDeBaixaDaPrevisao { get; set; }
            /// <summary>Valor baixado da previsão.</summary>
            public decimal Valor { get; set; }
        }

        /// <summary>
        /// Change request reusing DuplicataDTO; IdNota names the invoice, and the list has no
        /// initializer, so it is null until assigned.
        /// </summary>
        public class AlteracaoDeDuplicatasDTO
        {
            public int IdNota { get; set; }
            public string Justificativa { get; set; }
            public List<DuplicataDTO> Duplicatas { get; set; }
        }

        /// <summary>
        /// Invoice event record: XML text, access key, status code, timestamp, event name and
        /// protocol number.
        /// </summary>
        public class EventoDTO
        {
            public int IdNota { get; set; }
            public string ArquivoXml { get; set; }
            public string ChaveDeAcesso { get; set; }
            public string CodigoSituacao { get; set; }
            public DateTime DataEHora { get; set; }
            public string NomeEvento { get; set; }
            public string NumeroProtocolo { get; set; }
        }
    }
}
