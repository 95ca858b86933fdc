/*
 * Resets the technical-loss quantity and value to zero on a batch of storage cost records and
 * saves them in one submit through the injected repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;

namespace BusinessObjects.service
{
    public class CustoDeArmazenagemService
    {
        private readonly Repositorio repositorio;

        public CustoDeArmazenagemService(Repositorio repositorio)
        {
            this.repositorio = repositorio;
        }

        /// <summary>Zera a quantidade e o valor da quebra técnica dos custos; recusa um custo que não existe.</summary>
        public void ZeraQuebrasTecnicas(IEnumerable<int> idsCustos)
        {
            // Duplicate ids are dropped so the count check compares like with like: 3, 3, 7
            // becomes 3, 7.
            var ids = idsCustos.Distinct().ToList();
            var custos = repositorio.CustosDeArmazenagem.ListaCustos(ids);
            // Any missing id throws before a record changes or is submitted; if only 3 comes back,
            // the message lists 7.
            if (custos.Count != ids.Count)
                throw new InvalidOperationException("Custo de armazenagem não encontrado: " + string.Join(", ", ids.Except(custos.Select(c => c.Id))) + "!");
            foreach (var custo in custos)
            {
                custo.QuantidadeDeQuebraTecnica = 0;
                custo.ValorDeQuebraTecnica = 0;
            }
            repositorio.SubmitChanges();
        }
    }
}
