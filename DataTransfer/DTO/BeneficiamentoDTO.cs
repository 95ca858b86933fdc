using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>
    /// Beneficiamento: os insumos consumidos e os produtos obtidos numa data. O custo dos insumos
    /// passa aos produtos pelo percentual do custo de cada produto.
    /// </summary>
    public class BeneficiamentoDTO
    {
        public int Id { get; set; }
        public DateTime Data { get; set; }
        public List<ItemDTO> Insumos { get; set; } = new List<ItemDTO>();
        public List<ItemDTO> Produtos { get; set; } = new List<ItemDTO>();

        public class ItemDTO
        {
            public int Id { get; set; }
            public int IdLocalDeArmazenagem { get; set; }
            public int IdItemDeEstoque { get; set; }
            public int? IdLote { get; set; }
            public decimal Quantidade { get; set; }

            /// <summary>Só dos produtos: a parte (0 a 100) do custo dos insumos que o produto recebe.</summary>
            public decimal PercentualDoCusto { get; set; }

            /// <summary>Calculado: o custo do insumo consumido ou do produto obtido.</summary>
            public decimal Valor { get; set; }
        }
    }
}
