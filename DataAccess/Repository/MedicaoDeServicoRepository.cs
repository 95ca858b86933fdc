/*
 * Lists service measurements by the purchase order they belong to.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Compras;

namespace DataAccess.Repository
{
    public class MedicaoDeServicoRepository : BasicRepository<MedicaoDeServicoBO>
    {
        public MedicaoDeServicoRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public List<MedicaoDeServicoBO> ListaMedicoesDaOrdem(int idOrdem)
        {
            // Matches on IdOrdemDeCompra; the list is empty when there are none.
            return Linhas.Where(m => m.IdOrdemDeCompra == idOrdem).ToList();
        }
    }
}
