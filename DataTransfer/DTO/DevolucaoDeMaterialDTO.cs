using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Devolução ao estoque de itens retirados por uma requisição de material.</summary>
    public class DevolucaoDeMaterialDTO
    {
        public int IdRequisicaoDeMaterial { get; set; }
        public DateTime Data { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public List<ItemDeMaterialDTO> Itens { get; set; } = new List<ItemDeMaterialDTO>();
    }
}
