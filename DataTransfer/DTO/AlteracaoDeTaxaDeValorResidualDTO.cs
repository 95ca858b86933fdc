using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Uma taxa de valor residual (%) para todos os itens do imobilizado listados.</summary>
    public class AlteracaoDeTaxaDeValorResidualDTO
    {
        public List<int> IdsItens { get; set; } = new List<int>();
        public decimal Taxa { get; set; }
    }
}
