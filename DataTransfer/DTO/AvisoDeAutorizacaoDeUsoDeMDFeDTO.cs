/*
 * Carries an MDFe's Id with its issue date, access key, authorization protocol number and the XML
 * text.
 */
using System;

namespace DataTransfer.DTO
{
    public class AvisoDeAutorizacaoDeUsoDeMDFeDTO
    {
        public int IdMDFe { get; set; }
        public DateTime DataDeEmissao { get; set; }
        public string ChaveDeAcesso { get; set; }
        public string NumeroProtocoloAutorizacao { get; set; }
        public string ArquivoXml { get; set; }
    }
}
