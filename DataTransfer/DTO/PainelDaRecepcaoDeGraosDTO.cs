/*
 * Grain receiving panel: header totals plus one line per item and location with the same measures
 * and an average moisture; Linhas starts empty.
 */
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Recepção de grãos no período: totais e uma linha por item e local.</summary>
    public class PainelDaRecepcaoDeGraosDTO
    {
        public int NumeroDeCargas { get; set; }

        public decimal PesoLiquido { get; set; }

        public decimal Descontos { get; set; }

        /// <summary>
        /// Stored as given; nothing here computes it from PesoLiquido and Descontos, nor sums the
        /// lines into the header totals.
        /// </summary>
        public decimal PesoLiquidoFinal { get; set; }

        public List<LinhaDTO> Linhas { get; set; } = new List<LinhaDTO>();

        public class LinhaDTO
        {
            public int IdItemDeEstoque { get; set; }

            public string NomeDoItemDeEstoque { get; set; }

            public int IdLocalDeArmazenagem { get; set; }

            public string NomeDoLocalDeArmazenagem { get; set; }

            public int NumeroDeCargas { get; set; }

            public decimal PesoLiquido { get; set; }

            public decimal Descontos { get; set; }

            public decimal PesoLiquidoFinal { get; set; }

            public decimal UmidadeMedia { get; set; }
        }
    }
}
