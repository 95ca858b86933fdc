/*
 * Groups maintenance costs by fixed-asset item, each item listing dated cost lines, with a total
 * per item and one for the whole report; every list starts empty.
 */
using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Custos de manutenção por item do imobilizado, peça a peça, com totais por item e geral.</summary>
    public class CustosDeManutencaoAnaliticoDTO
    {
        public List<ItemDTO> Itens { get; set; } = new List<ItemDTO>();
        public decimal ValorTotal { get; set; }

        public class ItemDTO
        {
            public int IdItemDeImobilizado { get; set; }
            public string NomeDoItem { get; set; }
            public List<CustoDTO> Custos { get; set; } = new List<CustoDTO>();
            /// <summary>
            /// Set by the producer, not summed here from Custos, just like the report-wide
            /// ValorTotal.
            /// </summary>
            public decimal ValorTotal { get; set; }
        }

        public class CustoDTO
        {
            public int IdManutencao { get; set; }
            public DateTime Data { get; set; }
            public string Tipo { get; set; }
            public string DescricaoDaManutencao { get; set; }
            public string Descricao { get; set; }
            public decimal Quantidade { get; set; }
            public decimal ValorUnitario { get; set; }
            /// <summary>
            /// Holds whatever the producer sets; it is not derived here from Quantidade times
            /// ValorUnitario.
            /// </summary>
            public decimal ValorTotal { get; set; }
        }
    }
}
