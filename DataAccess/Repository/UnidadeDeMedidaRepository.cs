using System;
using System.Linq;
using DataAccess.Cache;
using DataAccess.Context;
using Domain.Estoques;

namespace DataAccess.Repository
{
    public class UnidadeDeMedidaRepository : BasicRepository<UnidadeDeMedidaBO>
    {
        public UnidadeDeMedidaRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>A unidade do cache do banco: uma cópia, não a linha da tabela.</summary>
        public UnidadeDeMedidaBO ConsultaUnidade(int id)
        {
            var cache = CacheProvider.RecuperaCache(WorkingUnit.DatabaseName);
            if (cache.UnidadesDeMedida == null)
                cache.UnidadesDeMedida = CopiaDasLinhas();
            cache.UnidadesDeMedida.TryGetValue(id, out var unidade);
            return Associa(unidade);
        }

        /// <summary>A linha da tabela: as alterações valem no banco.</summary>
        public UnidadeDeMedidaBO ConsultaUnidadeSemUsarCache(int id)
        {
            return ConsultaPorId(id);
        }

        /// <summary>Recusa uma abreviatura que outra unidade já usa.</summary>
        public void SalvaUnidade(UnidadeDeMedidaBO unidade)
        {
            if (Tabela.Any(u => u.Id != unidade.Id && string.Equals(u.Abreviatura, unidade.Abreviatura, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException("Já existe a unidade de medida " + unidade.Abreviatura + "!");
            Inclui(unidade);
            LimpaCache();
        }

        /// <summary>Recusa a unidade inexistente e a que algum item de estoque usa.</summary>
        public void ExcluiUnidade(int id)
        {
            var unidade = ConsultaPorId(id) ?? throw new InvalidOperationException("Unidade não encontrada!");
            if (WorkingUnit.GetDb().Banco.Tabela<ItemDeEstoqueBO>().Any(i => i.IdUnidadeDeMedida == id))
                throw new InvalidOperationException("A unidade de medida " + unidade.Abreviatura + " é usada por itens de estoque e não pode ser excluída!");
            Remove(id);
            LimpaCache();
        }

        private static void LimpaCache()
        {
            CacheProvider.RecuperaCache(WorkingUnit.DatabaseName).UnidadesDeMedida = null;
        }
    }
}
