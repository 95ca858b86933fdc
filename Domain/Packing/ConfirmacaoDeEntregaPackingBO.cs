/*
 * Records an event on a production pallet at a given date and time with a note; Atualiza copies
 * the four fields from the DTO as they are, with no checks or trimming.
 */
using System;
using DataTransfer.DTO;

namespace Domain.Packing
{
    public class ConfirmacaoDeEntregaPackingBO : BasicBO
    {
        public int IdPalletDaProducao { get; set; }
        public DateTime DataEHora { get; set; }
        public string Evento { get; set; }
        public string Observacao { get; set; }

        public void Atualiza(ConfirmacaoDeEntregaPackingDTO dto)
        {
            IdPalletDaProducao = dto.IdPalletDaProducao;
            DataEHora = dto.DataEHora;
            Evento = dto.Evento;
            Observacao = dto.Observacao;
        }
    }
}
