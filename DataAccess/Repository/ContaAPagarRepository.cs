/*
 * Lists, saves and deletes accounts payable, finding them by the document they came from.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Financeiro;

namespace DataAccess.Repository
{
    public class ContaAPagarRepository : BasicRepository<ContaAPagarBO>
    {
        public ContaAPagarRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public List<ContaAPagarBO> ListaContas(string origem, int idOrigem)
        {
            // A payable is tied to its source by the pair origem and idOrigem, and both must
            // match.
            return Linhas.Where(c => c.Origem == origem && c.IdOrigem == idOrigem).ToList();
        }

        public void Salva(ContaAPagarBO conta)
        {
            Inclui(conta);
        }

        public void Exclui(int id)
        {
            Remove(id);
        }
    }
}
