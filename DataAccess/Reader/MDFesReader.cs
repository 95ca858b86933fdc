/*
 * Lists the MDF-e manifests that match the filter as anonymous objects, each with the count of its
 * CT-e Ids, ordered by issue date. Null filter fields do not restrict.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Vendas;

namespace DataAccess.Reader
{
    /// <summary>Manifestos (MDF-e) do filtro.</summary>
    public class MDFesReader
    {
        private static List<T> Tabela<T>() => WorkingUnit.GetDb().Banco.Tabela<T>();

        public List<object> ListaMDFes(FiltroDeMDFesDTO filtro)
        {
            // The end bound is exclusive at midnight of the day after DataFinal, so DataFinal
            // 05/06 keeps manifests issued at any time on 05/06. The start bound compares the full
            // date and time as given.
            return Tabela<MDFeBO>()
                .Where(m => (filtro.IdInscricaoEstadual == null || m.IdInscricaoEstadual == filtro.IdInscricaoEstadual) && (filtro.Situacao == null || m.Situacao == filtro.Situacao)
                            && (filtro.DataInicial == null || m.DataDeEmissao >= filtro.DataInicial) && (filtro.DataFinal == null || m.DataDeEmissao < filtro.DataFinal.Value.Date.AddDays(1)))
                .OrderBy(m => m.DataDeEmissao)
                .Select(m => (object)new { m.Id, m.IdInscricaoEstadual, m.NumeroDoManifesto, m.Serie, m.DataDeEmissao, m.Ambiente, m.UFDeInicio, m.UFDeFim, m.Situacao, m.ChaveDeAcesso, QuantidadeDeCTes = m.IdsCTes.Count })
                .ToList();
        }
    }
}
