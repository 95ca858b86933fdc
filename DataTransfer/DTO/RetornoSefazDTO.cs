/*
 * Holds the outcome of a SEFAZ request: a success flag, the status code and reason, the access key
 * and the XML.
 */
namespace DataTransfer.DTO
{
    public class RetornoSefazDTO
    {
        public bool IsSucesso { get; set; }
        public string CStat { get; set; }
        public string XMotivo { get; set; }
        public string ChaveDeAcesso { get; set; }
        public string ArquivoXml { get; set; }
    }
}
