/*
 * Incoming supplier invoice request: header ids and dates, number, series and key, totals, and
 * lists of items, retentions and covered fiscal coupon ids. Each item has slots for a product or
 * service, an asset maintenance and a purchase order line, seven tax blocks sharing TributoDTO
 * (ICMS, ICMS-ST, PIS, PIS-ST, COFINS, COFINS-ST, IPI) and a list of debit postings. No list has
 * an initializer, so each stays null until assigned or read from the request.
 */
using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Nota fiscal de fornecedor enviada por um sistema externo (JSON lido com Newtonsoft).</summary>
    public class NotaFiscalDeEntradaIntegracaoRequestDTO
    {
        public int IdNota { get; set; }
        public int IdEmpresa { get; set; }
        public int? IdInscricaoEstadual { get; set; }
        public int? IdUnidadeDeNegocio { get; set; }
        public int IdFornecedor { get; set; }
        public int? IdPesagem { get; set; }
        public int IdAnoAgricola { get; set; }
        public int IdTipoDeEntrada { get; set; }
        public DateTime DataDeEmissao { get; set; }
        public DateTime DataDeEntrada { get; set; }
        public DateTime? DataDeVencimento { get; set; }
        /// <summary>
        /// The number is an int here, while SerieNotaFiscal is text.
        /// </summary>
        public int NumeroNotaFiscal { get; set; }
        public string SerieNotaFiscal { get; set; }
        public string ChaveDeAcesso { get; set; }
        public string NaturezaDaOperacao { get; set; }
        public string SiglaDoEstadoDeOrigem { get; set; }
        public string SiglaDoEstadoDeDestino { get; set; }
        public string TipoDeOperacao { get; set; }
        /// <summary>
        /// Kept as three independent values; nothing here checks that ValorLiquido equals
        /// ValorTotalDosProdutos minus ValorDoDesconto.
        /// </summary>
        public decimal ValorTotalDosProdutos { get; set; }
        public decimal ValorDoDesconto { get; set; }
        public decimal ValorLiquido { get; set; }
        public string CodigoDocumentoFiscalIcms { get; set; }
        public List<ItemDTO> Itens { get; set; }
        public List<RetencaoDTO> Retencoes { get; set; }
        /// <summary>
        /// Ids of the fiscal coupons this invoice covers.
        /// </summary>
        public List<int> IdsCuponsFiscaisAcobertados { get; set; }

        public class ItemDTO
        {
            /// <summary>
            /// Destino is free text; which of the sub-objects below apply to an item is not
            /// enforced in this type.
            /// </summary>
            public string Destino { get; set; }
            public int? IdLocalDeArmazenagem { get; set; }
            public ProdutoOuServicoDTO ProdutoOuServico { get; set; }
            public ManutencaoDeImobilizadoDTO ManutencaoDeImobilizado { get; set; }
            public OrdemDeCompraDTO OrdemDeCompra { get; set; }
            /// <summary>
            /// Each tax is its own TributoDTO reference and may be null independently of the
            /// others.
            /// </summary>
            public TributoDTO Icms { get; set; }
            public TributoDTO IcmsSt { get; set; }
            public TributoDTO Pis { get; set; }
            public TributoDTO PisSt { get; set; }
            public TributoDTO Cofins { get; set; }
            public TributoDTO CofinsSt { get; set; }
            public TributoDTO Ipi { get; set; }
            /// <summary>
            /// Debit postings for this item, each with its own optional account, cost center,
            /// business unit, party and rural property.
            /// </summary>
            public List<PartidaContabilDTO> Debitos { get; set; }
        }

        public class ProdutoOuServicoDTO
        {
            public int? IdItemDeEstoque { get; set; }
            public string Discriminacao { get; set; }
            public int? IdUnidade { get; set; }
            public int? IdLote { get; set; }
            public int? IdLaudoDeQualidade { get; set; }
            /// <summary>
            /// Three independent quantities; nothing here computes QuantidadeLiquida from
            /// Quantidade and QuantidadeDescontos.
            /// </summary>
            public decimal Quantidade { get; set; }
            public decimal QuantidadeDescontos { get; set; }
            public decimal QuantidadeLiquida { get; set; }
            public decimal Valor { get; set; }
            public decimal ValorDesconto { get; set; }
            public decimal ValorFrete { get; set; }
            public decimal ValorSeguro { get; set; }
            public decimal ValorOutrasDespesas { get; set; }
            /// <summary>
            /// ValorLiquido, ValorRateioFrete and ValorFinalLiquido are stored as sent, with no
            /// derivation in this type.
            /// </summary>
            public decimal ValorLiquido { get; set; }
            public decimal ValorRateioFrete { get; set; }
            public decimal ValorFinalLiquido { get; set; }
            public string GTINDoProduto { get; set; }
            public string CodigoNcmDoProduto { get; set; }
            public string OrigemMercadoria { get; set; }
            public string Cest { get; set; }
            public string CodigoExcecaoIpiDoProduto { get; set; }
            public string CodigoDoProdutoDoFornecedor { get; set; }
        }

        public class ManutencaoDeImobilizadoDTO
        {
            public int IdItemDeImobilizado { get; set; }
            public decimal LeituraHorimetro { get; set; }
            public string Especialidade { get; set; }
        }

        public class OrdemDeCompraDTO
        {
            /// <summary>
            /// Identifies the purchase order line this item refers to.
            /// </summary>
            public int IdItemDaOrdem { get; set; }

            /// <summary>1 = moeda corrente.</summary>
            public int IdMoeda { get; set; }
            public int IdUnidadeDeMedida { get; set; }
            public decimal ValorUnitarioMedio { get; set; }
        }

        public class TributoDTO
        {
            public string Cst { get; set; }
            /// <summary>
            /// Base, rate and amount are all sent: for a base of 1000 and Aliquota 18 the matching
            /// ValorDoTributo is 180, but no code here computes or checks it.
            /// </summary>
            public decimal ValorBaseDeCalculo { get; set; }

            /// <summary>Percentual.</summary>
            public decimal Aliquota { get; set; }
            public decimal ValorDoTributo { get; set; }
        }

        public class PartidaContabilDTO
        {
            /// <summary>
            /// Every field is nullable except Valor, so a posting can leave its account, cost
            /// center or other dimensions unset.
            /// </summary>
            public int? IdContaContabil { get; set; }
            public int? IdCentroDeCustos { get; set; }
            public int? IdUnidadeDeNegocio { get; set; }
            public int? IdClienteFornecedor { get; set; }
            public int? IdImovelRural { get; set; }
            public decimal Valor { get; set; }
        }

        public class RetencaoDTO
        {
            public string NomeDoImposto { get; set; }
            public decimal ValorDaBaseDeCalculo { get; set; }
            /// <summary>
            /// Percentagem, base and retained value arrive together; this type does not compute one
            /// from the others.
            /// </summary>
            public decimal Percentagem { get; set; }
            public decimal ValorDaRetencao { get; set; }
        }
    }
}
