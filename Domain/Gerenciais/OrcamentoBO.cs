using System;
using System.Collections.Generic;

namespace Domain.Gerenciais
{
    /// <summary>Orçamento (número e versão) de um período: o valor orçado por conta contábil e mês.</summary>
    public class OrcamentoBO : BasicBO
    {
        public int Numero { get; set; }
        public int Versao { get; set; }
        public string Descricao { get; set; }
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public List<Verba> Verbas { get; set; } = new List<Verba>();

        public class Verba
        {
            public int IdContaContabil { get; set; }

            /// <summary>Primeiro dia do mês orçado.</summary>
            public DateTime Mes { get; set; }
            public decimal Valor { get; set; }
        }
    }
}
