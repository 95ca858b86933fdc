using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Domain.Compras
{
    /// <summary>
    /// Nota fiscal de fornecedor (entrada): itens com tributos e partidas de débito, retenções.
    /// Guardada inteira, com os itens.
    /// </summary>
    public class NotaFiscalDeCompraBO : BasicBO
    {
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
        public int NumeroNotaFiscal { get; set; }
        public string SerieNotaFiscal { get; set; }
        public string ChaveDeAcesso { get; set; }
        public string NaturezaDaOperacao { get; set; }
        public string SiglaDoEstadoDeOrigem { get; set; }
        public string SiglaDoEstadoDeDestino { get; set; }
        public string TipoDeOperacao { get; set; }
        public string CodigoDocumentoFiscalIcms { get; set; }
        public decimal ValorTotalDosProdutos { get; set; }
        public decimal ValorDoDesconto { get; set; }
        public decimal ValorLiquido { get; set; }

        /// <summary>Nota que acoberta este cupom fiscal.</summary>
        public int? IdNotaMae { get; set; }
        public int? IdNotaDeDebito { get; set; }

        /// <summary>Situação de aprovação de uma compra feita sem ordem; null quando não se aplica.</summary>
        public string SituacaoDeCompraSemOrdem { get; set; }

        public List<Item> Itens { get; set; } = new List<Item>();
        public RetencoesBO Retencoes { get; set; } = new RetencoesBO();

        /// <summary>Total das retenções como estavam gravadas antes desta alteração.</summary>
        public decimal ValorTotalDasRetencoesPersistidas { get; set; }

        public class Item
        {
            public int Id { get; set; }

            /// <summary>Id do item de estoque.</summary>
            public int? IdItem { get; set; }

            [JsonIgnore]
            public Domain.Estoques.ItemDeEstoqueBO ItemDeEstoque { get; set; }

            public string Especificacoes { get; set; }

            /// <summary>Um dos DestinosDeCompras.</summary>
            public string Destino { get; set; }
            public int? IdLocalDeArmazenagem { get; set; }
            public int? IdUnidade { get; set; }
            public int? IdLote { get; set; }
            public int? IdLaudoDeQualidade { get; set; }
            public decimal Quantidade { get; set; }
            public decimal QuantidadeDescontos { get; set; }
            public decimal QuantidadeLiquida { get; set; }
            public decimal Valor { get; set; }
            public decimal ValorDesconto { get; set; }
            public decimal ValorFrete { get; set; }
            public decimal ValorSeguro { get; set; }
            public decimal ValorOutrasDespesas { get; set; }
            public decimal ValorLiquido { get; set; }
            public decimal ValorRateioFrete { get; set; }
            public decimal ValorFinalLiquido { get; set; }
            public string CodigoDoProdutoDoFornecedor { get; set; }

            public int? IdItemDeImobilizado { get; set; }
            public decimal? LeituraHorimetro { get; set; }
            public string Especialidade { get; set; }

            public int? IdOrdemDeCompra { get; set; }
            public int? IdItemDeOrdemDeCompra { get; set; }

            public Tributo Icms { get; set; }
            public Tributo IcmsSt { get; set; }
            public Tributo Pis { get; set; }
            public Tributo PisSt { get; set; }
            public Tributo Cofins { get; set; }
            public Tributo CofinsSt { get; set; }
            public Tributo Ipi { get; set; }

            public List<Partida> Debitos { get; set; } = new List<Partida>();
        }

        public class Tributo
        {
            public string Cst { get; set; }
            public decimal ValorBaseDeCalculo { get; set; }
            public decimal Aliquota { get; set; }
            public decimal ValorDoTributo { get; set; }
        }

        /// <summary>Débito do lançamento contábil da nota.</summary>
        public class Partida
        {
            public int IdContaContabil { get; set; }
            public int? IdCentroDeCustos { get; set; }
            public int? IdUnidadeDeNegocio { get; set; }
            public int? IdClienteFornecedor { get; set; }
            public int? IdImovelRural { get; set; }
            public decimal Valor { get; set; }
        }

        public class RetencoesBO : List<Retencao>
        {
            public decimal ValorTotal => this.Sum(r => r.ValorDaRetencao);
        }

        public class Retencao
        {
            public string NomeDoImposto { get; set; }
            public decimal ValorDaBaseDeCalculo { get; set; }
            public decimal Percentagem { get; set; }
            public decimal ValorDaRetencao { get; set; }
        }
    }
}
