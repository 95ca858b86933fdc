/*
 * Gets packing shipments by Id and saves them, both passing straight through to the
 * BasicRepository base.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Packing;

namespace DataAccess.Repository
{
    public class ExpedicaoPackingRepository : BasicRepository<ExpedicaoPackingBO>
    {
        public ExpedicaoPackingRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public ExpedicaoPackingBO ConsultaExpedicao(int id)
        {
            return ConsultaPorId(id);
        }

        public void SalvaExpedicao(ExpedicaoPackingBO expedicao)
        {
            Inclui(expedicao);
        }
    }
}
