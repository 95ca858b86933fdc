/*
 * Pairs a CTe Id with its access key string and nothing else.
 */
namespace DataTransfer.DTO
{
    public class AvisoDeTransmissaoDeCTeDTO
    {
        public int IdCTe { get; set; }
        public string ChaveDeAcesso { get; set; }
    }
}
