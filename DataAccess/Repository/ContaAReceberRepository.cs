/*
 * Fetches, lists, deletes and saves accounts receivable; the bulk operations take lists of Ids or
 * of contas.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Financeiro;

namespace DataAccess.Repository
{
    public class ContaAReceberRepository : BasicRepository<ContaAReceberBO>
    {
        public ContaAReceberRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public ContaAReceberBO Consulta(int id)
        {
            return ConsultaPorId(id);
        }

        public IEnumerable<ContaAReceberBO> Lista(List<int> ids)
        {
            // Ids absent from the table are skipped, so the result can be shorter than ids.
            return Linhas.Where(c => ids.Contains(c.Id)).ToList();
        }

        public void Exclui(List<int> ids)
        {
            Tabela.RemoveAll(c => ids.Contains(c.Id));
        }

        public void Salva(IEnumerable<ContaAReceberBO> contas)
        {
            // Each conta is passed to Inclui in turn.
            foreach (var conta in contas)
                Inclui(conta);
        }
    }
}
