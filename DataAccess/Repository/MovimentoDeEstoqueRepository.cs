/*
 * Stock movements, read by Id, by origin document, by stock sheet key, or by sets of locations and
 * items. They are saved singly or in bulk through Inclui and deleted by Id or by origin. The
 * key-based list supplies FichaDeEstoqueRepository, whose sheets keep its order.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Estoques;

namespace DataAccess.Repository
{
    public class MovimentoDeEstoqueRepository : BasicRepository<MovimentoDeEstoqueBO>
    {
        public MovimentoDeEstoqueRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public MovimentoDeEstoqueBO Consulta(int id)
        {
            return ConsultaPorId(id);
        }

        /// <summary>O movimento do documento, ou null.</summary>
        public MovimentoDeEstoqueBO Consulta(string origem, int idOrigem)
        {
            // Returns only the first match when several movements share the same origin.
            return Linhas.FirstOrDefault(m => m.Origem == origem && m.IdOrigem == idOrigem);
        }

        public IEnumerable<MovimentoDeEstoqueBO> ListaMovimentos(string origem, int idOrigem)
        {
            return Linhas.Where(m => m.Origem == origem && m.IdOrigem == idOrigem).ToList();
        }

        /// <summary>Os movimentos de uma ficha, em ordem de data.</summary>
        public List<MovimentoDeEstoqueBO> ListaMovimentos(FichaDeEstoqueBO.Chave chave)
        {
            // IdLote is compared as int?, so a null key matches only movements without a lot.
            return Linhas.Where(m => m.IdLocalDeArmazenagem == chave.IdLocalDeArmazenagem && m.IdItemDeEstoque == chave.IdItemDeEstoque && m.IdLote == chave.IdLote)
                .OrderBy(m => m.Data).ThenBy(m => m.IsEntrada ? 0 : 1).ThenBy(m => m.Id).ToList();
        }

        public List<MovimentoDeEstoqueBO> ListaMovimentos(List<int> idsLocais, List<int> idsItens)
        {
            return Linhas.Where(m => idsLocais.Contains(m.IdLocalDeArmazenagem) && idsItens.Contains(m.IdItemDeEstoque)).ToList();
        }

        public void SalvaMovimento(MovimentoDeEstoqueBO movimento)
        {
            Inclui(movimento);
        }

        public void SalvaMovimentos(List<MovimentoDeEstoqueBO> movimentos)
        {
            movimentos.ForEach(Inclui);
        }

        public void ExcluiMovimento(int id)
        {
            Remove(id);
        }

        public void ExcluiMovimentos(string origem, int idOrigem)
        {
            Tabela.RemoveAll(m => m.Origem == origem && m.IdOrigem == idOrigem);
        }

        public void ExcluiMovimentos(string origem, IEnumerable<int> idsOrigem)
        {
            // Origem is compared first, so the Id sequence is searched only for movements of that
            // origin.
            Tabela.RemoveAll(m => m.Origem == origem && idsOrigem.Contains(m.IdOrigem));
        }
    }
}
