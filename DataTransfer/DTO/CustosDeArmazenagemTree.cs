/*
 * Nests storage costs three levels deep: locations hold items, items hold dated cost entries, and
 * every child list starts empty, so a tree can be filled by adding without null checks.
 */
using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Custos de armazenagem por local e item, com a quebra técnica de cada custo.</summary>
    public class CustosDeArmazenagemTree
    {
        public List<LocalDTO> Locais { get; set; } = new List<LocalDTO>();

        public class LocalDTO
        {
            public int IdLocalDeArmazenagem { get; set; }

            public string Nome { get; set; }

            /// <summary>
            /// Nothing here sums it from Itens; the producer must set each level's Valor itself.
            /// </summary>
            public decimal Valor { get; set; }

            public List<ItemDTO> Itens { get; set; } = new List<ItemDTO>();
        }

        public class ItemDTO
        {
            public int IdItemDeEstoque { get; set; }

            public string Nome { get; set; }

            public decimal Valor { get; set; }

            public List<CustoDTO> Custos { get; set; } = new List<CustoDTO>();
        }

        public class CustoDTO
        {
            public int Id { get; set; }

            public DateTime DataInicial { get; set; }

            public DateTime DataFinal { get; set; }

            /// <summary>
            /// FormaDeCobranca is free text; no set of allowed values is enforced here.
            /// </summary>
            public string FormaDeCobranca { get; set; }

            public decimal Valor { get; set; }

            public decimal QuantidadeDeQuebraTecnica { get; set; }

            public decimal ValorDeQuebraTecnica { get; set; }
        }
    }
}
