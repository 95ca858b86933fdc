using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>
    /// Ordem de produção de um dia num packing house, pela ficha técnica; com as notas fiscais de
    /// saída da ordem e os pallets de entrega confirmada, cada um com a sua nota fiscal de remessa.
    /// </summary>
    public class OrdemDeProducaoPackingDTO
    {
        public int Id { get; set; }
        public int IdPackingHouse { get; set; }
        public DateTime Data { get; set; }
        public int IdFichaTecnica { get; set; }
        public string Observacao { get; set; }
        public List<IdentificadorDTO> NotasFiscaisDeSaida { get; set; } = new List<IdentificadorDTO>();
        public List<PalletDaProducaoPackingDTO> PalletsConfirmados { get; set; } = new List<PalletDaProducaoPackingDTO>();
    }
}
