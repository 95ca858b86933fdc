using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>
    /// Relatório de movimentação de estoque pelo PEPS (primeiro que entra, primeiro que sai): por
    /// ficha, as camadas de entrada no início, os movimentos do período (cada saída consome as
    /// camadas mais antigas e vale o custo delas) e as camadas que restam no fim.
    /// </summary>
    public class RelatorioDeMovimentacaoDeEstoquePepsDTO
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
            public int? IdLote { get; set; }
            public string NumeroDoLote { get; set; }
            public decimal QuantidadeInicial { get; set; }
            public decimal ValorInicial { get; set; }
            public List<CamadaDTO> CamadasIniciais { get; set; } = new List<CamadaDTO>();
            public List<MovimentoDTO> Movimentos { get; set; } = new List<MovimentoDTO>();
            public decimal QuantidadeFinal { get; set; }
            public decimal ValorFinal { get; set; }
            public List<CamadaDTO> CamadasFinais { get; set; } = new List<CamadaDTO>();
        }

        /// <summary>
        /// Um movimento: o Valor de uma entrada é o dela; o de uma saída é o custo PEPS, e as
        /// Camadas são as partes das entradas que ela consumiu.
        /// </summary>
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
            public List<CamadaDTO> Camadas { get; set; } = new List<CamadaDTO>();
            public decimal SaldoQuantidade { get; set; }
            public decimal SaldoValor { get; set; }
        }

        /// <summary>O que resta (ou foi consumido) de uma entrada: quantidade, custo unitário e valor.</summary>
        public class CamadaDTO
        {
            public int IdMovimentoDeEntrada { get; set; }
            public DateTime Data { get; set; }
            public decimal Quantidade { get; set; }
            public decimal CustoUnitario { get; set; }
            public decimal Valor { get; set; }
        }
    }
}
