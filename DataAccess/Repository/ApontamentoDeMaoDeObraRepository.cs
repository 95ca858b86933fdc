/*
 * Reads, saves and deletes labour entries, deleting many at once by Id.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.ControleAgricola;

namespace DataAccess.Repository
{
    public class ApontamentoDeMaoDeObraRepository : BasicRepository<ApontamentoDeMaoDeObraBO>
    {
        public ApontamentoDeMaoDeObraRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public ApontamentoDeMaoDeObraBO ConsultaApontamento(int id)
        {
            return ConsultaPorId(id);
        }

        public void SalvaApontamento(ApontamentoDeMaoDeObraBO apontamento)
        {
            Inclui(apontamento);
        }

        public void ExcluiApontamentos(IEnumerable<int> ids)
        {
            // ids is copied to a list once, so the predicate does not re-enumerate the caller's
            // sequence for every row. Ids not in the table are ignored.
            var lista = ids.ToList();
            Tabela.RemoveAll(a => lista.Contains(a.Id));
        }
    }
}
