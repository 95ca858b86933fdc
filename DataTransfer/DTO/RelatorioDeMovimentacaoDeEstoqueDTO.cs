/*
 * Holds data only. Fichas lists the cards for the DataInicial to DataFinal range, and each card
 * keeps its opening and closing quantity and value around its list of MovimentoDTO. Every list
 * starts empty, so a report with no cards, or a card with no movements, comes out as empty lists
 * rather than null.
 */
using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>
    /// Relatório de movimentação de estoque: por ficha (local, item e lote), o saldo inicial, os
    /// movimentos do período com o saldo corrente depois de cada um e o saldo final.
    /// </summary>
    public class RelatorioDeMovimentacaoDeEstoqueDTO
    {
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public List<FichaDTO> Fichas { get; set; } = new List<FichaDTO>();

        public class FichaDTO
        {
            public int IdLocalDeArmazenagem { get; set; }
            public string NomeDoLocalDeArmazenagem { get; set; }
            public int IdItemDeEstoque { get; set; }
            public string NomeDoItemDeEstoque { get; set; }
            /// <summary>
            /// IdLote is nullable, so a card can exist without a lot.
            /// </summary>
            public int? IdLote { get; set; }
            public string NumeroDoLote { get; set; }
            public decimal QuantidadeInicial { get; set; }
            public decimal ValorInicial { get; set; }
            public List<MovimentoDTO> Movimentos { get; set; } = new List<MovimentoDTO>();
            public decimal QuantidadeFinal { get; set; }
            public decimal ValorFinal { get; set; }
        }

        public class MovimentoDTO
        {
            public int Id { get; set; }
            public DateTime Data { get; set; }
            public string Origem { get; set; }
            public int IdOrigem { get; set; }
            public string Historico { get; set; }
            public bool IsEntrada { get; set; }
            public decimal Quantidade { get; set; }
            public decimal Valor { get; set; }
            /// <summary>
            /// SaldoQuantidade, SaldoValor and CustoMedio are the balances after this movement.
            /// Nothing in this class computes or checks them against Quantidade and Valor.
            /// </summary>
            public decimal SaldoQuantidade { get; set; }
            public decimal SaldoValor { get; set; }
            public decimal CustoMedio { get; set; }
        }
    }
}
