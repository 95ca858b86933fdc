/*
 * Names an MDFe by Id together with the Evento and Motivo text.
 */
namespace DataTransfer.DTO
{
    public class AvisoDeRejeicaoDeEventoDeMDFeDTO
    {
        public int IdMDFe { get; set; }
        public string Evento { get; set; }
        public string Motivo { get; set; }
    }
}
