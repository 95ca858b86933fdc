/*
 * Accounting entries, reached by Id or by their origin document, meaning an Origem string plus
 * IdOrigem. Lookups go through Linhas. Deletions by origin go straight to Tabela.RemoveAll and
 * remove every match.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.ContabilidadeGerencial;

namespace DataAccess.Repository
{
    public class LancamentoContabilRepository : BasicRepository<LancamentoContabilBO>
    {
        public LancamentoContabilRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public LancamentoContabilBO Consulta(int id)
        {
            return ConsultaPorId(id);
        }

        /// <summary>O lançamento do documento, ou null.</summary>
        public LancamentoContabilBO Consulta(string origem, int idOrigem)
        {
            // Returns only the first match when several entries share the same origin.
            return Linhas.FirstOrDefault(l => l.Origem == origem && l.IdOrigem == idOrigem);
        }

        public void Salva(LancamentoContabilBO lancamento)
        {
            Inclui(lancamento);
        }

        public void Salva(List<LancamentoContabilBO> lancamentos)
        {
            // Each entry passes through Inclui in list order.
            lancamentos.ForEach(Inclui);
        }

        public void Exclui(int id)
        {
            Remove(id);
        }

        public void Exclui(string origem, int idOrigem)
        {
            // Removes every entry of that origin; finding none is not an error.
            Tabela.RemoveAll(l => l.Origem == origem && l.IdOrigem == idOrigem);
        }

        public List<LancamentoContabilBO> Lista(string origem, IEnumerable<int> idsOrigem)
        {
            // The Ids are copied into a list once, so a lazy sequence is not re-run for every
            // entry.
            var ids = idsOrigem.ToList();
            return Linhas.Where(l => l.Origem == origem && ids.Contains(l.IdOrigem)).ToList();
        }

        public void Exclui(string origem, IEnumerable<int> idsOrigem)
        {
            // Origem is compared first, so the Id sequence is searched only for entries of that
            // origin.
            Tabela.RemoveAll(l => l.Origem == origem && idsOrigem.Contains(l.IdOrigem));
        }
    }
}
