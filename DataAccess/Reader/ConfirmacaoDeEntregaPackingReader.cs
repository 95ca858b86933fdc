/*
 * Lists the delivery confirmations for a packing production order in two steps. It first gets the
 * ids of the order's pallets, then the confirmations for those pallets, ordered by date and time
 * and then Id. An order without pallets gives an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Packing;

namespace DataAccess.Reader
{
    public class ConfirmacaoDeEntregaPackingReader
    {
        /// <summary>As confirmações de entrega dos pallets da ordem, por data e hora.</summary>
        public List<ConfirmacaoDeEntregaPackingDTO> ListaConfirmacoesDeEntrega(int idOrdem)
        {
            var banco = WorkingUnit.GetDb().Banco;
            var idsPallets = banco.Tabela<PalletDaProducaoPackingBO>().Where(p => p.IdOrdemDeProducao == idOrdem).Select(p => p.Id).ToList();
            return banco.Tabela<ConfirmacaoDeEntregaPackingBO>().Where(c => idsPallets.Contains(c.IdPalletDaProducao))
                .OrderBy(c => c.DataEHora).ThenBy(c => c.Id)
                .Select(c => new ConfirmacaoDeEntregaPackingDTO { Id = c.Id, IdPalletDaProducao = c.IdPalletDaProducao, DataEHora = c.DataEHora, Evento = c.Evento, Observacao = c.Observacao })
                .ToList();
        }
    }
}
