/*
 * Financing report criteria: company and supplier id lists, a flag that bypasses each list, their
 * display names as single strings, and a due-date period.
 */
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    public class FiltroDoRelatorioDeFinanciamentosDTO
    {
        /// <summary>
        /// Neither id list has an initializer, so both start null until assigned.
        /// </summary>
        public List<int> IdsEmpresas { get; set; }
        public List<int> IdsFornecedores { get; set; }

        /// <summary>Verdadeiro: ignora IdsEmpresas.</summary>
        public bool IsIncluirQualquerEmpresa { get; set; }

        /// <summary>Verdadeiro: ignora IdsFornecedores.</summary>
        public bool IsIncluirQualquerFornecedor { get; set; }
        public string NomesDasEmpresas { get; set; }
        public string NomesDosFornecedores { get; set; }
        public BasicPeriodoDTO PeriodoDeVencimento { get; set; }
    }
}
