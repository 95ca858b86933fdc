/*
 * Carries a CTe's Id with the protocol number, access key and XML text of its authorization.
 */
namespace DataTransfer.DTO
{
    public class AvisoDeAutorizacaoDeUsoDeCTeDTO
    {
        public int IdCTe { get; set; }
        public string NumeroProtocoloAutorizacao { get; set; }
        public string ChaveDeAcesso { get; set; }
        public string ArquivoXml { get; set; }
    }
}
