using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Um packing house com os anos e meses em que tem ordens de produção.</summary>
    public class ArvoreDeOrdensDeProducaoPackingDTO
    {
        public int IdPackingHouse { get; set; }
        public string Nome { get; set; }
        public List<AnoDTO> Anos { get; set; } = new List<AnoDTO>();

        public class AnoDTO
        {
            public int Ano { get; set; }
            public List<MesDTO> Meses { get; set; } = new List<MesDTO>();
        }

        public class MesDTO
        {
            public int Mes { get; set; }
            public int Ordens { get; set; }
        }
    }
}
