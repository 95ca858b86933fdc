/*
 * IRPF entries, listed by their own Ids or by the accounting entry they came from
 * (IdLancamentoContabil). All entries from one accounting entry are deleted together.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.IRPF;

namespace DataAccess.Repository
{
    public class LancamentoIRPFRepository : BasicRepository<LancamentoIRPFBO>
    {
        public LancamentoIRPFRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public List<LancamentoIRPFBO> Lista(IEnumerable<int> ids)
        {
            // Ids with no stored entry are skipped. ids is enumerated again for each entry.
            return Linhas.Where(l => ids.Contains(l.Id)).ToList();
        }

        /// <summary>Os lançamentos gerados do lançamento contábil.</summary>
        public List<LancamentoIRPFBO> ListaDaOrigem(int idLancamentoContabil)
        {
            return Linhas.Where(l => l.IdLancamentoContabil == idLancamentoContabil).ToList();
        }

        public void Salva(LancamentoIRPFBO lancamento)
        {
            Inclui(lancamento);
        }

        /// <summary>Exclui os lançamentos gerados do lançamento contábil.</summary>
        public void ExcluiLancamentoDaOrigem(int idLancamentoContabil)
        {
            // Removes every entry linked to that accounting entry; finding none is not an error.
            Tabela.RemoveAll(l => l.IdLancamentoContabil == idLancamentoContabil);
        }
    }
}
