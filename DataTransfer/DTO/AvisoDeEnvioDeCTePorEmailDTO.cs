/*
 * Pairs a CTe Id with an e-mail address string and nothing else.
 */
namespace DataTransfer.DTO
{
    public class AvisoDeEnvioDeCTePorEmailDTO
    {
        public int IdCTe { get; set; }
        public string Email { get; set; }
    }
}
