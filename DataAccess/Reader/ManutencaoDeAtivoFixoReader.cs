/*
 * Loads one fixed-asset maintenance record by Id and maps it to a DTO with the asset's name, its
 * line items and its total. ParaDTO is internal and is also used by ManutencoesDeAtivoFixoReader
 * for its period list.
 */
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Imobilizado;

namespace DataAccess.Reader
{
    public class ManutencaoDeAtivoFixoReader
    {
        /// <summary>A manutenção; nula quando não existe.</summary>
        public ManutencaoDeAtivoFixoDTO ConsultaManutencao(int id)
        {
            var manutencao = WorkingUnit.GetDb().Banco.Tabela<ManutencaoDeAtivoFixoBO>().FirstOrDefault(m => m.Id == id);
            return manutencao == null ? null : ParaDTO(manutencao);
        }

        /// <summary>
        /// Looks up the asset in the table on every call; when the asset is missing,
        /// NomeDoItemDeImobilizado is null.
        /// </summary>
        internal static ManutencaoDeAtivoFixoDTO ParaDTO(ManutencaoDeAtivoFixoBO manutencao)
        {
            var item = WorkingUnit.GetDb().Banco.Tabela<ItemDeImobilizadoBO>().FirstOrDefault(i => i.Id == manutencao.IdItemDeImobilizado);
            return new ManutencaoDeAtivoFixoDTO
            {
                Id = manutencao.Id,
                IdItemDeImobilizado = manutencao.IdItemDeImobilizado,
                NomeDoItemDeImobilizado = item?.Nome,
                Data = manutencao.Data,
                Tipo = manutencao.Tipo,
                Descricao = manutencao.Descricao,
                Itens = manutencao.Itens.Select(i => new ManutencaoDeAtivoFixoDTO.ItemDTO { Id = i.Id, Descricao = i.Descricao, Quantidade = i.Quantidade, ValorUnitario = i.ValorUnitario, ValorTotal = i.ValorTotal }).ToList(),
                ValorTotal = manutencao.ValorTotal
            };
        }
    }
}
