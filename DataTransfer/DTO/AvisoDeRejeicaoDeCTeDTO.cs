/*
 * Carries a CTe's Id, access key, XML text and the Motivo text of its rejection.
 */
namespace DataTransfer.DTO
{
    public class AvisoDeRejeicaoDeCTeDTO
    {
        public int IdCTe { get; set; }
        public string ChaveDeAcesso { get; set; }
        public string ArquivoXml { get; set; }
        public string Motivo { get; set; }
    }
}
