using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Pallet de uma ordem de produção, com as suas caixas e a embaladeira de cada uma.</summary>
    public class PalletDaProducaoPackingDTO
    {
        public int Id { get; set; }
        public int IdOrdemDeProducao { get; set; }
        public int IdPackingHouse { get; set; }
        public int NumeroDoPallet { get; set; }

        /// <summary>Calculados: o número de caixas e os quilos (caixas vezes PesoDaFichaTecnica).</summary>
        public int Caixas { get; set; }
        public decimal Volume { get; set; }

        public decimal PesoDaFichaTecnica { get; set; }
        public List<Caixa> CaixasDetalhadas { get; set; } = new List<Caixa>();
        public int? IdUltimoEvento { get; set; }
        public DateTime? DataDaConfirmacao { get; set; }
        public IdentificadorDTO NotaFiscalDeRemessa { get; set; }

        public class Caixa
        {
            public int Id { get; set; }
            public int IdEmbaladeira { get; set; }
        }
    }
}
