/*
 * Pairs an MDFe Id with a Motivo text and nothing else.
 */
namespace DataTransfer.DTO
{
    public class AvisoDeRejeicaoDeMDFeDTO
    {
        public int IdMDFe { get; set; }
        public string Motivo { get; set; }
    }
}
