/*
 * Keeps one generated tax file for a company and date range, with its name and full text; Atualiza
 * overwrites every field from the DTO, generation date and content included, without any checks.
 */
using System;
using DataTransfer.DTO;

namespace Domain.IRPF
{
    /// <summary>Arquivo da EFD ICMS/IPI gerado para uma empresa e período.</summary>
    public class ExportacaoEFDBO : BasicBO
    {
        public int IdEmpresa { get; set; }
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public DateTime DataDeGeracao { get; set; }
        public string NomeDoArquivo { get; set; }
        public string Conteudo { get; set; }

        public void Atualiza(ExportacaoEFDDTO dto)
        {
            IdEmpresa = dto.IdEmpresa;
            DataInicial = dto.DataInicial;
            DataFinal = dto.DataFinal;
            DataDeGeracao = dto.DataDeGeracao;
            NomeDoArquivo = dto.NomeDoArquivo;
            Conteudo = dto.Conteudo;
        }
    }
}
