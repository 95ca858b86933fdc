using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Meses das depreciações (datas inclusive); empresa e itens quando informados.</summary>
    public class FiltroDepreciacoesDTO
    {
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public int? IdEmpresa { get; set; }
        public List<int> IdsItens { get; set; }
    }
}
