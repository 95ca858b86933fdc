/*
 * Records which company periods were exported for EFD, and can delete those records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.IRPF;

namespace DataAccess.Repository
{
    public class ExportacaoEFDRepository : BasicRepository<ExportacaoEFDBO>
    {
        public ExportacaoEFDRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>Verdadeiro quando o período da empresa já foi exportado.</summary>
        public bool IsExportado(int idEmpresa, DateTime dataInicial)
        {
            // Only the date part of DataInicial is compared, so a period stored at 08:00 still
            // matches a dataInicial at midnight of the same day.
            return Tabela.Any(e => e.IdEmpresa == idEmpresa && e.DataInicial.Date == dataInicial.Date);
        }

        public void SalvaExportacao(ExportacaoEFDBO exportacao)
        {
            Inclui(exportacao);
        }

        public void ExcluiExportacoes(List<int> ids)
        {
            // Ids that are not present are ignored.
            Tabela.RemoveAll(e => ids.Contains(e.Id));
        }
    }
}
