/*
 * Stock lots, with two rules. A lot number must be unique per item, ignoring case. A lot cannot be
 * deleted while any stock movement references it.
 */
using System;
using System.Linq;
using DataAccess.Context;
using Domain.Estoques;

namespace DataAccess.Repository
{
    public class LoteDeEstoqueRepository : BasicRepository<LoteDeEstoqueBO>
    {
        public LoteDeEstoqueRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public LoteDeEstoqueBO ConsultaLote(int id)
        {
            return ConsultaPorId(id);
        }

        /// <summary>Recusa um número que o item já tem noutro lote.</summary>
        public void SalvaLote(LoteDeEstoqueBO lote)
        {
            // Excluding the lot's own Id lets it be saved again unchanged. "A1" and "a1" clash for
            // the same item, and two lots with a null number also clash.
            if (Tabela.Any(l => l.Id != lote.Id && l.IdItemDeEstoque == lote.IdItemDeEstoque && string.Equals(l.Numero, lote.Numero, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException("O item de estoque já tem o lote " + lote.Numero + "!");
            Inclui(lote);
        }

        /// <summary>Recusa o lote inexistente e o que tem movimentos de estoque.</summary>
        public void ExcluiLote(int id)
        {
            var lote = ConsultaPorId(id) ?? throw new InvalidOperationException("Lote não encontrado!");
            // Checks the movement table directly through WorkingUnit.
            if (WorkingUnit.GetDb().Banco.Tabela<MovimentoDeEstoqueBO>().Any(m => m.IdLote == id))
                throw new InvalidOperationException("O lote " + lote.Numero + " tem movimentos de estoque e não pode ser excluído!");
            Remove(id);
        }
    }
}
