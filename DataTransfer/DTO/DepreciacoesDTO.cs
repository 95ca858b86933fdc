using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>As depreciações mensais dos itens do imobilizado e o seu total.</summary>
    public class DepreciacoesDTO
    {
        public List<DepreciacaoDTO> Depreciacoes { get; set; } = new List<DepreciacaoDTO>();
        public decimal ValorTotal { get; set; }

        /// <summary>
        /// Depreciação de um item num mês: o valor do mês, o acumulado desde a aquisição e o valor
        /// contábil (aquisição menos acumulado) ao fim do mês.
        /// </summary>
        public class DepreciacaoDTO
        {
            public int IdItemDeImobilizado { get; set; }
            public string NomeDoItem { get; set; }
            public DateTime Mes { get; set; }
            public decimal ValorDeAquisicao { get; set; }
            public decimal ValorDepreciavel { get; set; }
            public decimal Valor { get; set; }
            public decimal ValorAcumulado { get; set; }
            public decimal ValorContabil { get; set; }
            public int? IdContaDebito { get; set; }
            public int? IdContaCredito { get; set; }
        }
    }
}
