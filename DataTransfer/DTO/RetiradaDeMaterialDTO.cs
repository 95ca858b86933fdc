using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Retirada de itens de uma requisição de material de um local de armazenagem.</summary>
    public class RetiradaDeMaterialDTO
    {
        public int IdRequisicaoDeMaterial { get; set; }
        public DateTime Data { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public List<ItemDeMaterialDTO> Itens { get; set; } = new List<ItemDeMaterialDTO>();
    }
}
