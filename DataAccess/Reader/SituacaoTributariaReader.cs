/*
 * Returns the tax situations ordered by Cst as domain objects, without mapping them to DTOs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Vendas;

namespace DataAccess.Reader
{
    /// <summary>Situações tributárias do IBS/CBS.</summary>
    public class SituacaoTributariaReader
    {
        /// <summary>
        /// Reads the table from the working unit on every call.
        /// </summary>
        private static List<T> Tabela<T>() => WorkingUnit.GetDb().Banco.Tabela<T>();

        public List<SituacaoTributariaBO> ListaSituacoesTributarias()
        {
            return Tabela<SituacaoTributariaBO>().OrderBy(s => s.Cst).ToList();
        }
    }
}
