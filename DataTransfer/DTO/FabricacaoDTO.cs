using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>
    /// Fabricação: uma quantidade de um produto obtida num local consumindo ingredientes; o custo
    /// do produto é o dos ingredientes.
    /// </summary>
    public class FabricacaoDTO
    {
        public int Id { get; set; }
        public DateTime Data { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public int IdItemDeEstoque { get; set; }
        public int? IdLote { get; set; }
        public decimal Quantidade { get; set; }

        /// <summary>Calculado: o custo do produto.</summary>
        public decimal Valor { get; set; }

        public List<IngredienteDTO> Ingredientes { get; set; } = new List<IngredienteDTO>();

        public class IngredienteDTO
        {
            public int Id { get; set; }
            public int IdLocalDeArmazenagem { get; set; }
            public int IdItemDeEstoque { get; set; }
            public int? IdLote { get; set; }
            public decimal Quantidade { get; set; }

            /// <summary>Calculado: o custo do ingrediente consumido.</summary>
            public decimal Valor { get; set; }
        }
    }
}
