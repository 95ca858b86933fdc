/*
 * Fixed asset items: lookup, save, a delete that is refused while maintenances exist, and bulk
 * changes to the residual value rate and the depreciation accounts. Every bulk change goes through
 * Existentes, which resolves all Ids before any item is touched. One unknown Id therefore aborts
 * the change with no item altered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Imobilizado;

namespace DataAccess.Repository
{
    /// <summary>Inventário do imobilizado.</summary>
    public class ItemDeImobilizadoRepository : BasicRepository<ItemDeImobilizadoBO>
    {
        public ItemDeImobilizadoRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>O item; nulo quando não existe.</summary>
        public ItemDeImobilizadoBO Consulta(int id)
        {
            return ConsultaPorId(id);
        }

        public void Salva(ItemDeImobilizadoBO item)
        {
            Inclui(item);
        }

        /// <summary>Recusa o item que tem manutenções gravadas (a chave estrangeira delas).</summary>
        public void ExcluiItem(int id)
        {
            // Throws for an unknown Id before the maintenance check. The returned item is not
            // used.
            Existente(id);
            // Only maintenance records from ManutencoesDeAtivoFixo block the deletion.
            if (Repositorio.ManutencoesDeAtivoFixo.ListaManutencoesDoItem(id).Any())
                throw new InvalidOperationException("Não é possível excluir o item pois existem manutenções relacionadas!");
            Remove(id);
        }

        /// <summary>Grava a taxa em todos os itens.</summary>
        public void SalvaTaxaDeValorResidual(AlteracaoDeTaxaDeValorResidualDTO alteracao)
        {
            // Runs on a list that is already fully resolved, so the rate reaches every item or
            // none.
            Existentes(alteracao.IdsItens).ForEach(i => i.TaxaDeValorResidual = alteracao.Taxa);
        }

        public void SalvaContaDebitoDepreciacao(AlteracaoDeContaContabilDeImobilizadoDTO alteracao)
        {
            Existentes(alteracao.IdsItens).ForEach(i => i.IdContaDebitoDepreciacao = alteracao.IdConta);
        }

        public void SalvaContaCreditoDepreciacao(AlteracaoDeContaContabilDeImobilizadoDTO alteracao)
        {
            Existentes(alteracao.IdsItens).ForEach(i => i.IdContaCreditoDepreciacao = alteracao.IdConta);
        }

        private ItemDeImobilizadoBO Existente(int id)
        {
            // The message carries the missing Id.
            return Consulta(id) ?? throw new InvalidOperationException(string.Format("Item do imobilizado {0} não encontrado!", id));
        }

        private List<ItemDeImobilizadoBO> Existentes(IEnumerable<int> ids)
        {
            // A null or empty Id list is rejected before any lookup.
            if (ids == null || !ids.Any())
                throw new InvalidOperationException("Informe os itens do imobilizado!");
            // Distinct resolves a repeated Id only once. ToList forces every lookup here, so the
            // first unknown Id throws before the caller changes anything.
            return ids.Distinct().Select(Existente).ToList();
        }
    }
}
