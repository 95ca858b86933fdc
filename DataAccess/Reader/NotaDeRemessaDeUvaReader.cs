/*
 * Builds the shipment note for a packing expedition. There is one item per pallet, with the
 * product name, boxes and kilos, plus totals. The product is reached through the chain pallet →
 * production order → technical sheet → stock item, each step a lookup in a dictionary loaded once.
 * Any broken link leaves the product null instead of failing.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Packing;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class NotaDeRemessaDeUvaReader
    {
        /// <summary>
        /// A nota de remessa da expedição: um item por pallet, com o produto da ficha técnica da
        /// ordem, as caixas e os quilos, e os totais; null quando a expedição não existe.
        /// </summary>
        public NotaDeRemessaDeUvaDTO ConsultaNota(int idExpedicao)
        {
            var banco = WorkingUnit.GetDb().Banco;
            var expedicao = banco.Tabela<ExpedicaoPackingBO>().FirstOrDefault(e => e.Id == idExpedicao);
            if (expedicao == null)
                return null;
            // The whole tables are loaded into Id dictionaries once per note, so the per-pallet
            // chain uses hash lookups.
            var ordens = banco.Tabela<OrdemDeProducaoPackingBO>().ToDictionary(o => o.Id);
            var fichas = banco.Tabela<FichaTecnicaPackingBO>().ToDictionary(f => f.Id);
            var itens = banco.Tabela<ItemDeEstoqueBO>().ToDictionary(i => i.Id);
            var nota = new NotaDeRemessaDeUvaDTO
            {
                IdExpedicao = expedicao.Id,
                Data = expedicao.Data,
                PackingHouse = banco.Tabela<PackingHouseBO>().FirstOrDefault(p => p.Id == expedicao.IdPackingHouse)?.Nome,
                Destinatario = expedicao.Destinatario,
                Placa = expedicao.Placa,
                Motorista = expedicao.Motorista,
                Itens = banco.Tabela<PalletDaProducaoPackingBO>().Where(p => expedicao.IdsPalletsDaProducao.Contains(p.Id)).OrderBy(p => p.NumeroDoPallet).Select(p =>
                {
                    ordens.TryGetValue(p.IdOrdemDeProducao, out var ordem);
                    FichaTecnicaPackingBO ficha = null;
                    ItemDeEstoqueBO produto = null;
                    // The item lookup runs only when both the order and the sheet were found;
                    // otherwise produto stays null and Produto is null.
                    if (ordem != null && fichas.TryGetValue(ordem.IdFichaTecnica, out ficha))
                        itens.TryGetValue(ficha.IdProduto, out produto);
                    return new NotaDeRemessaDeUvaDTO.Item { NumeroDoPallet = p.NumeroDoPallet, Produto = produto?.Nome, Caixas = p.Caixas, Quilos = p.Volume };
                }).ToList()
            };
            // Totals are summed from the built items, so they cover exactly the pallets listed;
            // with no pallets both totals are zero.
            nota.TotalDeCaixas = nota.Itens.Sum(i => i.Caixas);
            nota.TotalDeQuilos = nota.Itens.Sum(i => i.Quilos);
            return nota;
        }
    }
}
