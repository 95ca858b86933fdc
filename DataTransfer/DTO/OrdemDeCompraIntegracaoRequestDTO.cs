/*
 * Purchase order request: sender identity, header text and ids, totals, an optional exchange
 * block, three addresses, items and installments. Data, DataDeReferencia, DataVencimento and
 * MesDeReferencia are all strings, so any parsing happens outside this type.
 */
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>
    /// Ordem de compra enviada por um sistema externo. As datas vêm como texto; as listas que o
    /// remetente omite chegam nulas (o serializador do WCF não roda construtores).
    /// </summary>
    public class OrdemDeCompraIntegracaoRequestDTO
    {
        public int IdOrdem { get; set; }
        /// <summary>
        /// Sender identity as plain strings: name, Senha and computer name.
        /// </summary>
        public UsuarioDTO Usuario { get; set; }
        public string Data { get; set; }
        public string TipoDeOrdem { get; set; }
        public string Titulo { get; set; }
        /// <summary>
        /// Year, registration, map, crop and investment center are nullable and may be left unset;
        /// company and supplier are non-nullable ints, so an omitted value reads as zero.
        /// </summary>
        public int? IdAnoAgricola { get; set; }
        public int IdEmpresa { get; set; }
        public int? IdInscricaoEstadual { get; set; }
        public int IdFornecedor { get; set; }
        public int? IdMapa { get; set; }
        public int? IdCultura { get; set; }
        public int? IdCentroDeInvestimento { get; set; }
        public string CondicaoDePagamento { get; set; }
        public string FormaDePagamento { get; set; }
        public string PrazoDeEntrega { get; set; }
        public string NumeroDoPedido { get; set; }
        /// <summary>
        /// Header totals are stored independently; nothing here checks ValorLiquido against
        /// ValorBruto minus ValorDoDesconto or against the items' sums.
        /// </summary>
        public decimal ValorBruto { get; set; }
        public decimal ValorDoDesconto { get; set; }
        public decimal ValorLiquido { get; set; }

        /// <summary>A ordem chega aprovada pelo usuário que a envia.</summary>
        public bool IsAprovada { get; set; }
        /// <summary>
        /// Optional exchange block; null when the sender omits it.
        /// </summary>
        public CambioDTO Cambio { get; set; }
        /// <summary>
        /// Three separate EnderecoDTO references with text fields only, each of which may be null.
        /// </summary>
        public EnderecoDTO EnderecoDeEntrega { get; set; }
        public EnderecoDTO EnderecoDeCobranca { get; set; }
        public EnderecoDTO EnderecoDeFaturamento { get; set; }
        public List<ItemDTO> Itens { get; set; }
        public List<ParcelaDTO> Parcelas { get; set; }

        public class UsuarioDTO
        {
            public string Nome { get; set; }
            public string Senha { get; set; }
            public string NomeDoComputador { get; set; }
        }

        public class CambioDTO
        {
            public int IdMoeda { get; set; }
            public string DataDeReferencia { get; set; }
            public decimal TaxaDeCambio { get; set; }
        }

        public class EnderecoDTO
        {
            public string Logradouro { get; set; }
            public string Numero { get; set; }
            public string Complemento { get; set; }
            public string Bairro { get; set; }
            public string Cidade { get; set; }
            public string Estado { get; set; }
            public string Cep { get; set; }
        }

        public class ItemDTO
        {
            public int? IdItemDeEstoque { get; set; }
            public string NomeDoProduto { get; set; }
            public int? IdCultura { get; set; }
            public int? IdOperacaoAgricola { get; set; }
            /// <summary>
            /// Unit of measure is a non-nullable int on every line, while the stock item id is
            /// optional, so a line may name its product only through NomeDoProduto.
            /// </summary>
            public int IdUnidadeDeMedida { get; set; }
            public decimal Quantidade { get; set; }
            public decimal PrecoUnitario { get; set; }
            public decimal ValorBruto { get; set; }
            public decimal ValorDoDesconto { get; set; }
            /// <summary>
            /// Stored separately from ValorDoDesconto; no apportioning logic lives in this type.
            /// </summary>
            public decimal ValorRateioDesconto { get; set; }
            public decimal ValorLiquido { get; set; }
            /// <summary>
            /// Destino is free text; IdItemDeImobilizado beside it is nullable.
            /// </summary>
            public string Destino { get; set; }
            public int? IdItemDeImobilizado { get; set; }
            public List<OrigemDTO> Origens { get; set; }
        }

        /// <summary>Linha de requisição de compra que o item atende, com a quantidade atendida.</summary>
        public class OrigemDTO
        {
            public int IdItemDeRequisicao { get; set; }
            public decimal Quantidade { get; set; }
        }

        public class ParcelaDTO
        {
            public int NumeroParcela { get; set; }
            public decimal Valor { get; set; }

            /// <summary>yyyyMM.</summary>
            public string MesDeReferencia { get; set; }
            public string DataVencimento { get; set; }
        }
    }
}
