using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class MovimentoDeEstoqueReader
    {
        /// <summary>Os movimentos de um documento (origem e Id), na ordem em que foram gravados.</summary>
        public List<MovimentoDeEstoqueBO> Lista(string origem, int idOrigem)
        {
            return WorkingUnit.GetDb().Banco.Tabela<MovimentoDeEstoqueBO>()
                .Where(m => m.Origem == origem && m.IdOrigem == idOrigem)
                .OrderBy(m => m.Id)
                .ToList();
        }
    }
}
