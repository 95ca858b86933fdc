/*
 * Carries the MDFe and condutor Ids plus XmlDaAutorizacao as text.
 */
namespace DataTransfer.DTO
{
    public class AdicaoDeCondutorEmMDFeDTO
    {
        public int IdMDFe { get; set; }
        public int IdCondutor { get; set; }
        public string XmlDaAutorizacao { get; set; }
    }
}
