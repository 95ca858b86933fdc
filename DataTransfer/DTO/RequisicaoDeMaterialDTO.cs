using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>
    /// Requisição de material: quem pede, a conta contábil (e o centro de custo) em que o material é
    /// consumido, os itens pedidos, as ordens de serviço a que serve e as manutenções de ativos fixos
    /// com a leitura do horímetro.
    /// </summary>
    public class RequisicaoDeMaterialDTO
    {
        public int Id { get; set; }
        public DateTime DataDeEmissao { get; set; }
        public string Requisitante { get; set; }
        public int? IdContaContabil { get; set; }
        public int? IdCentroDeCusto { get; set; }
        public List<ItemDTO> Itens { get; set; } = new List<ItemDTO>();
        public List<int> IdsOrdensDeServico { get; set; } = new List<int>();
        public List<ManutencaoDTO> ManutencoesDeAtivoFixo { get; set; } = new List<ManutencaoDTO>();

        /// <summary>Item pedido; com IsAssociarGtin, o Gtin é gravado no item de estoque.</summary>
        public class ItemDTO
        {
            public int Id { get; set; }
            public int IdItemDeEstoque { get; set; }
            public decimal Quantidade { get; set; }
            public string Gtin { get; set; }
            public bool IsAssociarGtin { get; set; }
        }

        public class ManutencaoDTO
        {
            public int Id { get; set; }
            public int? IdItemDeImobilizado { get; set; }
            public decimal LeituraHorimetro { get; set; }
        }
    }
}
