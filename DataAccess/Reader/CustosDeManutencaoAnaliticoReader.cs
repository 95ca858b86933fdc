/*
 * Lists the parts and services of maintenance records, grouped by fixed-asset item, with a total
 * per item and a grand total. The period filter compares by day. The item and type filters apply
 * only when set. Each group then flattens its maintenances' lines in date and id order. The totals
 * are filled in after the list is built.
 */
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Imobilizado;

namespace DataAccess.Reader
{
    public class CustosDeManutencaoAnaliticoReader
    {
        /// <summary>
        /// As peças e os serviços das manutenções do período (datas inclusive), do item e do tipo
        /// quando informados, agrupados por item do imobilizado (por nome) e em ordem de data.
        /// </summary>
        public CustosDeManutencaoAnaliticoDTO Lista(FiltroDeCustosDeManutencaoAnaliticoDTO filtro)
        {
            var banco = WorkingUnit.GetDb().Banco;
            // Searched once per group with FirstOrDefault; an item id absent from this table
            // yields a null NomeDoItem.
            var itensDoImobilizado = banco.Tabela<ItemDeImobilizadoBO>();
            // Both sides of the date filter are cut to Date, so a DataFinal carrying a morning
            // time still keeps a maintenance from late that same day.
            var itens = banco.Tabela<ManutencaoDeAtivoFixoBO>()
                .Where(m => m.Data.Date >= filtro.DataInicial.Date && m.Data.Date <= filtro.DataFinal.Date)
                .Where(m => filtro.IdItemDeImobilizado == null || m.IdItemDeImobilizado == filtro.IdItemDeImobilizado)
                .Where(m => string.IsNullOrEmpty(filtro.Tipo) || m.Tipo == filtro.Tipo)
                .GroupBy(m => m.IdItemDeImobilizado)
                .Select(g => new CustosDeManutencaoAnaliticoDTO.ItemDTO
                {
                    IdItemDeImobilizado = g.Key,
                    NomeDoItem = itensDoImobilizado.FirstOrDefault(i => i.Id == g.Key)?.Nome,
                    Custos = g.OrderBy(m => m.Data).ThenBy(m => m.Id)
                        .SelectMany(m => m.Itens.Select(i => new CustosDeManutencaoAnaliticoDTO.CustoDTO
                        {
                            IdManutencao = m.Id,
                            Data = m.Data,
                            Tipo = m.Tipo,
                            DescricaoDaManutencao = m.Descricao,
                            Descricao = i.Descricao,
                            Quantidade = i.Quantidade,
                            ValorUnitario = i.ValorUnitario,
                            ValorTotal = i.ValorTotal
                        })).ToList()
                })
                .OrderBy(i => i.NomeDoItem).ThenBy(i => i.IdItemDeImobilizado)
                .ToList();
            // An item total is the sum of its lines' ValorTotal. A maintenance with no lines adds
            // no rows, so its group can show a total of 0. The grand total then adds the item
            // totals.
            itens.ForEach(i => i.ValorTotal = i.Custos.Sum(c => c.ValorTotal));
            return new CustosDeManutencaoAnaliticoDTO { Itens = itens, ValorTotal = itens.Sum(i => i.ValorTotal) };
        }
    }
}
