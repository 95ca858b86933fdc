/*
 * Filters CT-e records by state registration, situation and issue date, orders them by issue date
 * and maps each one with CTeReader.Resumo. The variant without MDF-e first gathers the CT-e ids of
 * every manifest that is not cancelled and excludes those ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Constants.Constants;
using Domain.Vendas;

namespace DataAccess.Reader
{
    /// <summary>CT-es do filtro.</summary>
    public class CTesReader
    {
        private static List<T> Tabela<T>() => WorkingUnit.GetDb().Banco.Tabela<T>();

        public List<object> ListaCTes(FiltroDeCTesDTO filtro)
        {
            return Lista(filtro, Tabela<CTeBO>());
        }

        /// <summary>Os CT-es do filtro que não estão em nenhum manifesto não cancelado.</summary>
        public List<object> ListaCTesSemMDFe(FiltroDeCTesDTO filtro)
        {
            var emManifestos = Tabela<MDFeBO>().Where(m => m.Situacao != SituacoesMDFe.Cancelado).SelectMany(m => m.IdsCTes).ToList();
            return Lista(filtro, Tabela<CTeBO>().Where(c => !emManifestos.Contains(c.Id)));
        }

        private static List<object> Lista(FiltroDeCTesDTO filtro, IEnumerable<CTeBO> ctes)
        {
            // Each null filter field is ignored. DataFinal covers its whole day: a final date of
            // the 10th keeps issues before midnight starting the 11th. DataInicial is compared
            // with its time as given.
            return ctes.Where(c => (filtro.IdInscricaoEstadual == null || c.IdInscricaoEstadual == filtro.IdInscricaoEstadual) && (filtro.Situacao == null || c.Situacao == filtro.Situacao)
                                   && (filtro.DataInicial == null || c.Identificacao.DataDeEmissao >= filtro.DataInicial) && (filtro.DataFinal == null || c.Identificacao.DataDeEmissao < filtro.DataFinal.Value.Date.AddDays(1)))
                .OrderBy(c => c.Identificacao.DataDeEmissao)
                .Select(CTeReader.Resumo)
                .ToList();
        }
    }
}
