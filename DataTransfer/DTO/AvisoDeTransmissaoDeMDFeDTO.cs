/*
 * Pairs an MDFe Id with the NumeroReciboSefaz string and nothing else.
 */
namespace DataTransfer.DTO
{
    public class AvisoDeTransmissaoDeMDFeDTO
    {
        public int IdMDFe { get; set; }
        public string NumeroReciboSefaz { get; set; }
    }
}
