/*
 * Reads stock items in three ways: by type, those that are not agricultural products, or one by
 * id. All paths share Itens and ParaDTO, so every result has the same fields.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class ItemDeEstoqueReader
    {
        /// <summary>
        /// Read again from the unit of work on each access.
        /// </summary>
        private static List<ItemDeEstoqueBO> Itens
        {
            get { return WorkingUnit.GetDb().Banco.Tabela<ItemDeEstoqueBO>(); }
        }

        public List<ItemDeEstoqueDTO> ListaItensDoTipo(int idTipo)
        {
            // Keeps the items of the type and sorts them by name.
            return Itens.Where(i => i.IdTipo == idTipo).OrderBy(i => i.Nome).Select(ParaDTO).ToList();
        }

        public List<ItemDeEstoqueDTO> ListaProdutosNaoAgricolas()
        {
            // Keeps the items whose IsProdutoAgricola is false, sorted by name.
            return Itens.Where(i => !i.IsProdutoAgricola).OrderBy(i => i.Nome).Select(ParaDTO).ToList();
        }

        /// <summary>O item; nulo quando não existe.</summary>
        public ItemDeEstoqueDTO ConsultaItem(int id)
        {
            // Returns null when no item has the id.
            var item = Itens.FirstOrDefault(i => i.Id == id);
            return item == null ? null : ParaDTO(item);
        }

        /// <summary>
        /// Copies id, name, GTIN, type, class, unit of measure, accounting account and the
        /// agricultural flag; nullable ids stay null.
        /// </summary>
        private static ItemDeEstoqueDTO ParaDTO(ItemDeEstoqueBO item)
        {
            return new ItemDeEstoqueDTO
            {
                Id = item.Id,
                Nome = item.Nome,
                GTIN = item.GTIN,
                IdTipo = item.IdTipo,
                Classe = item.Classe,
                IdUnidadeDeMedida = item.IdUnidadeDeMedida,
                IdContaContabil = item.IdContaContabil,
                IsProdutoAgricola = item.IsProdutoAgricola
            };
        }
    }
}
