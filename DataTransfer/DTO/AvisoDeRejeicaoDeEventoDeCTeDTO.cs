/*
 * Names a CTe by Id together with the Evento and Motivo text.
 */
namespace DataTransfer.DTO
{
    public class AvisoDeRejeicaoDeEventoDeCTeDTO
    {
        public int IdCTe { get; set; }
        public string Evento { get; set; }
        public string Motivo { get; set; }
    }
}
