/*
 * Lists the movements recorded against a fixed asset item.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Imobilizado;

namespace DataAccess.Repository
{
    public class MovimentoDeImobilizadoRepository : BasicRepository<MovimentoDeImobilizadoBO>
    {
        public MovimentoDeImobilizadoRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public IEnumerable<MovimentoDeImobilizadoBO> ListaMovimentosDoItemDeImobilizado(int idItemDeImobilizado)
        {
            // Returns a new list, which is empty when the item has no movements.
            return Linhas.Where(m => m.IdItemDeImobilizado == idItemDeImobilizado).ToList();
        }
    }
}
