using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Retirada de insumos de uma ordem de serviço de um local de armazenagem.</summary>
    public class MovimentacaoDeInsumosDTO
    {
        public int IdOrdemDeServico { get; set; }
        public DateTime Data { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public List<ItemDeMaterialDTO> Itens { get; set; } = new List<ItemDeMaterialDTO>();
    }
}
