/*
 * Fixed asset maintenances, read by Id or by item. Unlike the other repositories here,
 * SalvaManutencao numbers new items before Inclui runs. ExcluiManutencoes removes Ids one at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Imobilizado;

namespace DataAccess.Repository
{
    /// <summary>Manutenções de ativos fixos, gravadas com os seus itens.</summary>
    public class ManutencaoDeAtivoFixoRepository : BasicRepository<ManutencaoDeAtivoFixoBO>
    {
        public ManutencaoDeAtivoFixoRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>A manutenção; nula quando não existe.</summary>
        public ManutencaoDeAtivoFixoBO ConsultaManutencao(int id)
        {
            return ConsultaPorId(id);
        }

        public IEnumerable<ManutencaoDeAtivoFixoBO> ListaManutencoesDoItem(int idItemDeImobilizado)
        {
            return Linhas.Where(m => m.IdItemDeImobilizado == idItemDeImobilizado).ToList();
        }

        /// <summary>Inclui a manutenção nova; os itens novos recebem Id.</summary>
        public void SalvaManutencao(ManutencaoDeAtivoFixoBO manutencao)
        {
            // The largest item Id is taken over stored maintenances before this one is included.
            // DefaultIfEmpty() gives 0 when none exist, so with stored Ids up to 4 the new items
            // get 5, 6 and so on.
            var ultimoItem = Tabela.SelectMany(m => m.Itens).Select(i => i.Id).DefaultIfEmpty().Max();
            manutencao.Itens.Where(i => i.Id == 0).ToList().ForEach(i => i.Id = ++ultimoItem);
            Inclui(manutencao);
        }

        public void ExcluiManutencoes(IEnumerable<int> ids)
        {
            foreach (var id in ids)
            {
                // Each Id is checked just before its removal, so an unknown Id throws after the
                // earlier Ids are already removed.
                if (ConsultaPorId(id) == null)
                    throw new InvalidOperationException(string.Format("Manutenção {0} não encontrada!", id));
                Remove(id);
            }
        }
    }
}
