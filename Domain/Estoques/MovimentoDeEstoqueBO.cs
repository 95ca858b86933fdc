using System;
using DataTransfer.DTO;
using Newtonsoft.Json;

namespace Domain.Estoques
{
    /// <summary>
    /// Entrada ou saída de um item num local (e lote), com a quantidade e o valor; o saldo
    /// corrente depois dele é calculado pela ficha de estoque.
    /// </summary>
    public class MovimentoDeEstoqueBO : BasicBO
    {
        public string Origem { get; set; }
        public int IdOrigem { get; set; }
        public DateTime Data { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public int IdItemDeEstoque { get; set; }
        public int? IdLote { get; set; }
        public bool IsEntrada { get; set; }
        public decimal Quantidade { get; set; }

        /// <summary>Valor total; o de uma saída é calculado pelo custo médio da ficha.</summary>
        public decimal Valor { get; set; }

        [JsonIgnore]
        public decimal ValorMovimento
        {
            get { return Valor; }
        }

        public string Historico { get; set; }

        [JsonIgnore]
        public ItemDeEstoqueBO ItemDeEstoque { get; set; }

        public int IdUsuario { get; set; }
        public DateTime DataEHora { get; set; }
        public string NumeroDocumento { get; set; }
        public decimal NumeroDeVolumes { get; set; }
        public decimal Multiplo { get; set; }
        public int IdUnidadeDeVolume { get; set; }
        public int IdUnidadeDeMedida { get; set; }

        /// <summary>Os mesmos dados sob os nomes com que os documentos de grãos montam o movimento.</summary>
        [JsonIgnore]
        public int IdItem
        {
            get { return IdItemDeEstoque; }
            set { IdItemDeEstoque = value; }
        }

        [JsonIgnore]
        public int IdLocal
        {
            get { return IdLocalDeArmazenagem; }
            set { IdLocalDeArmazenagem = value; }
        }

        [JsonIgnore]
        public DateTime DataReferencia
        {
            get { return Data; }
            set { Data = value; }
        }

        /// <summary>"ENTRADA" ou "SAIDA".</summary>
        [JsonIgnore]
        public string Natureza
        {
            get { return IsEntrada ? "ENTRADA" : "SAIDA"; }
            set { IsEntrada = value == "ENTRADA"; }
        }

        /// <summary>Saldo em quantidade, valor e custo médio da ficha depois deste movimento.</summary>
        public decimal SaldoQuantidade { get; set; }
        public decimal SaldoValor { get; set; }
        public decimal CustoMedio { get; set; }

        [JsonIgnore]
        public FichaDeEstoqueBO.Chave Chave
        {
            get { return new FichaDeEstoqueBO.Chave { IdLocalDeArmazenagem = IdLocalDeArmazenagem, IdItemDeEstoque = IdItemDeEstoque, IdLote = IdLote }; }
        }

        /// <summary>Preenche o movimento de um ajuste de estoque.</summary>
        public void Atualiza(AjusteDeEstoqueDTO dto)
        {
            Origem = "Ajuste";
            Data = dto.Data;
            IdLocalDeArmazenagem = dto.IdLocalDeArmazenagem;
            IdItemDeEstoque = dto.IdItemDeEstoque;
            IdLote = dto.IdLote;
            IsEntrada = dto.IsEntrada;
            Quantidade = dto.Quantidade;
            Valor = dto.Valor;
            Historico = dto.Historico;
        }
    }
}
