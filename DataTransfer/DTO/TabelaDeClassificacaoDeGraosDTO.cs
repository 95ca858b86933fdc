using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>
    /// Tabela de classificação de grãos: por característica medida (umidade, impureza...), as faixas
    /// de valores e o percentual do peso descontado em cada uma.
    /// </summary>
    public class TabelaDeClassificacaoDeGraosDTO
    {
        public int Id { get; set; }

        public byte[] TimeStamp { get; set; }

        public string Nome { get; set; }

        public int? IdCultura { get; set; }

        public List<FaixaDTO> Faixas { get; set; } = new List<FaixaDTO>();

        public class FaixaDTO
        {
            /// <summary>"UMIDADE" ou "IMPUREZA".</summary>
            public string Caracteristica { get; set; }

            public decimal ValorInicial { get; set; }

            public decimal ValorFinal { get; set; }

            public decimal PercentualDeDesconto { get; set; }
        }
    }
}
