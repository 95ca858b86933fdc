using System;

namespace DataTransfer.DTO
{
    /// <summary>Evento de entrega de um pallet (por exemplo, recebido no destino).</summary>
    public class ConfirmacaoDeEntregaPackingDTO
    {
        public int Id { get; set; }
        public int IdPalletDaProducao { get; set; }
        public DateTime DataEHora { get; set; }
        public string Evento { get; set; }
        public string Observacao { get; set; }
    }
}
