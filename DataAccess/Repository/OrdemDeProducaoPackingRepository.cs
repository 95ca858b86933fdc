/*
 * Packing production orders, read, saved, listed and deleted by Id, and found by technical sheet.
 * Links to outgoing invoices can be saved on their own, without saving the whole order.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Packing;

namespace DataAccess.Repository
{
    public class OrdemDeProducaoPackingRepository : BasicRepository<OrdemDeProducaoPackingBO>
    {
        public OrdemDeProducaoPackingRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public OrdemDeProducaoPackingBO ConsultaOrdem(int id)
        {
            return ConsultaPorId(id);
        }

        public void SalvaOrdem(OrdemDeProducaoPackingBO ordem)
        {
            Inclui(ordem);
        }

        public List<OrdemDeProducaoPackingBO> ListaOrdens(List<int> ids)
        {
            return Linhas.Where(o => ids.Contains(o.Id)).ToList();
        }

        public void ExcluiOrdens(List<int> ids)
        {
            // Removes every listed order; unknown Ids are ignored.
            Tabela.RemoveAll(o => ids.Contains(o.Id));
        }

        /// <summary>As ordens de produção que usam a ficha técnica.</summary>
        public List<OrdemDeProducaoPackingBO> OrdensDeFicha(int idFicha)
        {
            // Matches on IdFichaTecnica; the list is empty when no order uses the sheet.
            return Linhas.Where(o => o.IdFichaTecnica == idFicha).ToList();
        }

        /// <summary>Grava só a relação da ordem gravada com as suas notas fiscais de saída.</summary>
        public void SalvaRelacaoNotasFiscaisDeSaida(OrdemDeProducaoPackingBO ordem)
        {
            var gravada = ConsultaPorId(ordem.Id);
            // Nothing happens when the order is not stored.
            if (gravada != null)
                gravada.IdsNotasFiscaisDeSaida = ordem.IdsNotasFiscaisDeSaida.ToList();
        }
    }
}
