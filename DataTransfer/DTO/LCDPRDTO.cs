using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Livro caixa digital do produtor rural: lançamentos do período com o saldo após cada um.</summary>
    public class LCDPRDTO
    {
        public List<LinhaDTO> Linhas { get; set; } = new List<LinhaDTO>();
        public decimal TotalDeEntradas { get; set; }
        public decimal TotalDeSaidas { get; set; }
        public decimal SaldoFinal { get; set; }

        public class LinhaDTO
        {
            public DateTime Data { get; set; }
            public string CodigoDoImovel { get; set; }
            public string NumeroDoDocumento { get; set; }
            public string Historico { get; set; }
            /// <summary>1 = receita da atividade rural, 2 = despesa de custeio e investimentos.</summary>
            public int TipoDeLancamento { get; set; }
            public decimal ValorEntrada { get; set; }
            public decimal ValorSaida { get; set; }
            public decimal SaldoFinal { get; set; }
            /// <summary>P = positivo, N = negativo.</summary>
            public string NaturezaDoSaldo { get; set; }
        }
    }
}
