/*
 * Lists the scheduled maintenances of a fixed asset item.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Imobilizado;

namespace DataAccess.Repository
{
    public class ManutencaoAgendadaRepository : BasicRepository<ManutencaoAgendadaBO>
    {
        public ManutencaoAgendadaRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public IEnumerable<ManutencaoAgendadaBO> ListaManutencoesAgendadasParaItemDeImobilizado(int idItemDeImobilizado)
        {
            // Returns a new list, which is empty when the item has none.
            return Linhas.Where(m => m.IdItemDeImobilizado == idItemDeImobilizado).ToList();
        }
    }
}
