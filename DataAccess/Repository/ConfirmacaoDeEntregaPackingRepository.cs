/*
 * Gets packing delivery confirmations by Id and saves them. Both pass straight to the
 * BasicRepository base, using the Repositorio handed in by the caller.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Packing;

namespace DataAccess.Repository
{
    public class ConfirmacaoDeEntregaPackingRepository : BasicRepository<ConfirmacaoDeEntregaPackingBO>
    {
        public ConfirmacaoDeEntregaPackingRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public ConfirmacaoDeEntregaPackingBO ConsultaConfirmacaoDeEntrega(int id)
        {
            return ConsultaPorId(id);
        }

        public void SalvaConfirmacaoDeEntrega(ConfirmacaoDeEntregaPackingBO confirmacao)
        {
            Inclui(confirmacao);
        }
    }
}
