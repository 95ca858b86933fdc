/*
 * Reads production pallets in three ways: the highest pallet number of a packing house, the
 * pallets of a production order without their boxes, and a single pallet with its boxes. All DTOs
 * come from ParaDTO. ParaDTO derives the per-box weight and, when boxes are requested, queries the
 * boxes table once per pallet.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Packing;

namespace DataAccess.Reader
{
    public class PalletDaProducaoPackingReader
    {
        /// <summary>O maior número de pallet do packing house; 0 quando não há pallets.</summary>
        public int ConsultaNumeroDoUltimoPallet(int idPackingHouse)
        {
            // DefaultIfEmpty supplies 0 when the packing house has no pallets, so Max does not
            // throw on an empty sequence.
            return WorkingUnit.GetDb().Banco.Tabela<PalletDaProducaoPackingBO>().Where(p => p.IdPackingHouse == idPackingHouse).Select(p => p.NumeroDoPallet).DefaultIfEmpty().Max();
        }

        public List<PalletDaProducaoPackingDTO> ListaPalletsDaProducao(int idOrdem)
        {
            // Passing false skips the boxes query, which leaves CaixasDetalhadas as an empty list
            // rather than null.
            return WorkingUnit.GetDb().Banco.Tabela<PalletDaProducaoPackingBO>().Where(p => p.IdOrdemDeProducao == idOrdem)
                .OrderBy(p => p.NumeroDoPallet).Select(p => ParaDTO(p, false)).ToList();
        }

        /// <summary>O pallet com as suas caixas; null quando não existe.</summary>
        public PalletDaProducaoPackingDTO ConsultaPalletDaProducao(int idPallet)
        {
            // Passing true loads the boxes. The result is null when no pallet has the id.
            return WorkingUnit.GetDb().Banco.Tabela<PalletDaProducaoPackingBO>().Where(p => p.Id == idPallet).Select(p => ParaDTO(p, true)).FirstOrDefault();
        }

        /// <summary>
        /// PesoDaFichaTecnica is Volume divided by Caixas, so 600 over 50 boxes gives 12, and it is
        /// 0 when Caixas is 0. With comCaixas, boxes are read ordered by id. NotaFiscalDeRemessa is
        /// null when the pallet has no shipment invoice id; otherwise it is an identifier wrapping
        /// that id.
        /// </summary>
        internal static PalletDaProducaoPackingDTO ParaDTO(PalletDaProducaoPackingBO pallet, bool comCaixas)
        {
            return new PalletDaProducaoPackingDTO
            {
                Id = pallet.Id,
                IdOrdemDeProducao = pallet.IdOrdemDeProducao,
                IdPackingHouse = pallet.IdPackingHouse,
                NumeroDoPallet = pallet.NumeroDoPallet,
                Caixas = pallet.Caixas,
                Volume = pallet.Volume,
                PesoDaFichaTecnica = pallet.Caixas == 0 ? 0 : pallet.Volume / pallet.Caixas,
                CaixasDetalhadas = !comCaixas ? new List<PalletDaProducaoPackingDTO.Caixa>() : WorkingUnit.GetDb().Banco.Tabela<CaixaDePalletDaProducaoPackingBO>()
                    .Where(c => c.IdPalletDaProducao == pallet.Id).OrderBy(c => c.Id)
                    .Select(c => new PalletDaProducaoPackingDTO.Caixa { Id = c.Id, IdEmbaladeira = c.IdEmbaladeira }).ToList(),
                IdUltimoEvento = pallet.IdUltimoEvento,
                DataDaConfirmacao = pallet.DataDaConfirmacao,
                NotaFiscalDeRemessa = pallet.IdNotaFiscalDeRemessa == null ? null : new IdentificadorDTO { Id = pallet.IdNotaFiscalDeRemessa.Value }
            };
        }
    }
}
