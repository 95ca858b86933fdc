/*
 * Wraps an XML file's text together with the Id of its record.
 */
namespace DataTransfer.DTO
{
    public class EnvelopeArquivoXmlDTO
    {
        public int Id { get; set; }
        public string ArquivoXml { get; set; }
    }
}
