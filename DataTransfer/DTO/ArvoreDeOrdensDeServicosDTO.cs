using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>As ordens de serviço por ano agrícola, safra, fazenda e operação.</summary>
    public class ArvoreDeOrdensDeServicosDTO
    {
        public List<No> Nos { get; set; } = new List<No>();

        public class No
        {
            public string Nome { get; set; }
            public int? IdOrdemDeServico { get; set; }
            public List<No> Nos { get; set; } = new List<No>();
        }
    }
}
