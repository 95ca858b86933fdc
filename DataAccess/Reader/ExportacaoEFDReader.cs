/*
 * Lists a company's stored EFD exports, newest period first, each with its period, generation
 * date, file name and content.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.IRPF;

namespace DataAccess.Reader
{
    public class ExportacaoEFDReader
    {
        /// <summary>As exportações da empresa, da mais recente à mais antiga.</summary>
        public List<ExportacaoEFDDTO> ListaExportacoes(int idEmpresa)
        {
            // Exports with the same start date are ordered by id, highest first. Conteudo is
            // copied for every row, so the list carries the full content of each file.
            return WorkingUnit.GetDb().Banco.Tabela<ExportacaoEFDBO>()
                .Where(e => e.IdEmpresa == idEmpresa)
                .OrderByDescending(e => e.DataInicial).ThenByDescending(e => e.Id)
                .Select(e => new ExportacaoEFDDTO
                {
                    Id = e.Id,
                    IdEmpresa = e.IdEmpresa,
                    DataInicial = e.DataInicial,
                    DataFinal = e.DataFinal,
                    DataDeGeracao = e.DataDeGeracao,
                    NomeDoArquivo = e.NomeDoArquivo,
                    Conteudo = e.Conteudo
                })
                .ToList();
        }
    }
}
