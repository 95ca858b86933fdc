using System;

namespace DataTransfer.DTO
{
    /// <summary>Arquivo da EFD ICMS/IPI de uma empresa e período.</summary>
    public class ExportacaoEFDDTO
    {
        public int Id { get; set; }
        public int IdEmpresa { get; set; }
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public DateTime DataDeGeracao { get; set; }
        public string NomeDoArquivo { get; set; }
        public string Conteudo { get; set; }
    }
}
