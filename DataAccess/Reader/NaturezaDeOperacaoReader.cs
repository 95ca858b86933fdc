/*
 * Reads operation natures, both as a list sorted by description and as a single lookup by Id. Both
 * go through ParaDTO into the same DTO, which carries the debit, credit and cost account Ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Vendas;

namespace DataAccess.Reader
{
    /// <summary>Naturezas de operação.</summary>
    public class NaturezaDeOperacaoReader
    {
        private static List<T> Tabela<T>() => WorkingUnit.GetDb().Banco.Tabela<T>();

        public List<NaturezaDeOperacaoDTO> Lista()
        {
            return Tabela<NaturezaDeOperacaoBO>().OrderBy(n => n.Descricao).Select(ParaDTO).ToList();
        }

        /// <summary>A natureza; nula quando não existe.</summary>
        public NaturezaDeOperacaoDTO Consulta(int id)
        {
            // Returns null rather than throwing when no nature has the Id.
            var natureza = Tabela<NaturezaDeOperacaoBO>().FirstOrDefault(n => n.Id == id);
            return natureza == null ? null : ParaDTO(natureza);
        }

        private static NaturezaDeOperacaoDTO ParaDTO(NaturezaDeOperacaoBO n)
        {
            // Only the flag and the account Ids are copied; no account names are resolved here.
            return new NaturezaDeOperacaoDTO { Id = n.Id, Descricao = n.Descricao, IsContabilizavel = n.IsContabilizavel, IdContaContabilDeDebito = n.IdContaContabilDeDebito, IdContaContabilDeCredito = n.IdContaContabilDeCredito, IdContaContabilDeCusto = n.IdContaContabilDeCusto };
        }
    }
}
