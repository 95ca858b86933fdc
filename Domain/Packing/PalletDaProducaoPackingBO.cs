using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using Newtonsoft.Json;

namespace Domain.Packing
{
    /// <summary>
    /// Pallet de uma ordem de produção. As caixas ficam na sua própria tabela; Caixas e Volume são
    /// calculados de CaixasDetalhadas por quem grava as caixas, não vêm do cliente.
    /// </summary>
    public class PalletDaProducaoPackingBO : BasicBO
    {
        public int IdOrdemDeProducao { get; set; }
        public int IdPackingHouse { get; set; }
        public int NumeroDoPallet { get; set; }
        public int Caixas { get; set; }
        public decimal Volume { get; set; }
        public int? IdUltimoEvento { get; set; }
        public DateTime? DataDaConfirmacao { get; set; }
        public int? IdNotaFiscalDeRemessa { get; set; }

        [JsonIgnore]
        public List<CaixaDePalletDaProducaoPackingBO> CaixasDetalhadas { get; set; } = new List<CaixaDePalletDaProducaoPackingBO>();

        public void Atualiza(PalletDaProducaoPackingDTO dto)
        {
            IdOrdemDeProducao = dto.IdOrdemDeProducao;
            IdPackingHouse = dto.IdPackingHouse;
            CaixasDetalhadas = (dto.CaixasDetalhadas ?? new List<PalletDaProducaoPackingDTO.Caixa>())
                .Select(c => new CaixaDePalletDaProducaoPackingBO { Id = c.Id, IdPalletDaProducao = Id, IdEmbaladeira = c.IdEmbaladeira })
                .ToList();
        }
    }
}
