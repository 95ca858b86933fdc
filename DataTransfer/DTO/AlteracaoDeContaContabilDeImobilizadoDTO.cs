using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Uma conta contábil de depreciação para todos os itens do imobilizado listados.</summary>
    public class AlteracaoDeContaContabilDeImobilizadoDTO
    {
        public List<int> IdsItens { get; set; } = new List<int>();
        public int IdConta { get; set; }
    }
}
