/*
 * Looks up how a supplier's code maps within a class (classe), either a single code or all of them
 * as a dictionary keyed by the supplier's code, and saves new equivalences through the base
 * Inclui.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Estoques;

namespace DataAccess.Repository
{
    public class EquivalenciaFornecedorRepository : BasicRepository<EquivalenciaFornecedorBO>
    {
        public EquivalenciaFornecedorRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>A equivalência do código do fornecedor na classe; nula quando não há.</summary>
        public EquivalenciaFornecedorBO ConsultaEquivalencia(int idFornecedor, string classe, string valor)
        {
            // Only the searched code is trimmed, and a null valor stays null, so it matches only
            // rows whose Valor is null.
            valor = valor?.Trim();
            return Linhas.FirstOrDefault(e => e.IdFornecedor == idFornecedor && e.Classe == classe && e.Valor == valor);
        }

        /// <summary>As equivalências do fornecedor na classe, pelo código do fornecedor.</summary>
        public Dictionary<string, EquivalenciaFornecedorBO> ListaEquivalenciasAsDictionary(int idFornecedor, string classe)
        {
            // ToDictionary throws when two rows of the same supplier and class share a Valor, or
            // when a Valor is null.
            return Linhas.Where(e => e.IdFornecedor == idFornecedor && e.Classe == classe).ToDictionary(e => e.Valor);
        }

        public void SalvaEquivalencia(EquivalenciaFornecedorBO equivalencia)
        {
            Inclui(equivalencia);
        }
    }
}
