using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Cache;
using DataAccess.Context;
using Domain.Estoques;

namespace DataAccess.Repository
{
    public class ItemDeEstoqueRepository : BasicRepository<ItemDeEstoqueBO>
    {
        public ItemDeEstoqueRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>
        /// O item do cache do banco: uma cópia, não a linha da tabela. Para alterar um item use
        /// ConsultaSemUsarCache (ou grave a cópia com Salva, que a põe no lugar da linha).
        /// </summary>
        public ItemDeEstoqueBO Consulta(int id)
        {
            var cache = CacheProvider.RecuperaCache(WorkingUnit.DatabaseName);
            if (cache.ItensDeEstoque == null)
                cache.ItensDeEstoque = CopiaDasLinhas();
            cache.ItensDeEstoque.TryGetValue(id, out var item);
            return Associa(item);
        }

        /// <summary>A linha da tabela: as alterações valem no banco.</summary>
        public ItemDeEstoqueBO ConsultaSemUsarCache(int id)
        {
            return ConsultaPorId(id);
        }

        public void Salva(List<ItemDeEstoqueBO> itens)
        {
            foreach (var item in itens)
                Salva(item);
        }

        public void Salva(ItemDeEstoqueBO item)
        {
            Inclui(item);
            LimpaCache();
        }

        /// <summary>Recusa o item inexistente e o que tem movimentos de estoque ou lotes.</summary>
        public void Exclui(int id)
        {
            var item = ConsultaPorId(id) ?? throw new InvalidOperationException("Item de estoque não encontrado!");
            var banco = WorkingUnit.GetDb().Banco;
            if (banco.Tabela<MovimentoDeEstoqueBO>().Any(m => m.IdItemDeEstoque == id))
                throw new InvalidOperationException("O item de estoque " + item.Nome + " tem movimentos de estoque e não pode ser excluído!");
            if (banco.Tabela<LoteDeEstoqueBO>().Any(l => l.IdItemDeEstoque == id))
                throw new InvalidOperationException("O item de estoque " + item.Nome + " tem lotes e não pode ser excluído!");
            Remove(id);
            LimpaCache();
        }

        private static void LimpaCache()
        {
            CacheProvider.RecuperaCache(WorkingUnit.DatabaseName).ItensDeEstoque = null;
        }
    }
}
