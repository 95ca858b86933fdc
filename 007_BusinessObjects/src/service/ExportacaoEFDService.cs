using System;
using DataTransfer.DTO;

namespace BusinessObjects.service
{
    /// <summary>Gera o arquivo da EFD ICMS/IPI da empresa e período do DTO.</summary>
    public class ExportacaoEFDService
    {
        public ExportacaoEFDDTO Exporta(ExportacaoEFDDTO dto)
        {
            throw new NotImplementedException("Exportação da EFD ICMS/IPI ainda não disponível.");
        }
    }
}
