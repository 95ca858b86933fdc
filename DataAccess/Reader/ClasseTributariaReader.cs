/*
 * Returns every IBS/CBS tax class straight from the table, ordered by Codigo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Vendas;

namespace DataAccess.Reader
{
    /// <summary>Classes tributárias do IBS/CBS.</summary>
    public class ClasseTributariaReader
    {
        /// <summary>
        /// Shorthand for the table of T from the current working unit's database.
        /// </summary>
        private static List<T> Tabela<T>() => WorkingUnit.GetDb().Banco.Tabela<T>();

        public List<ClasseTributariaBO> ListaClassesTributarias()
        {
            return Tabela<ClasseTributariaBO>().OrderBy(c => c.Codigo).ToList();
        }
    }
}
