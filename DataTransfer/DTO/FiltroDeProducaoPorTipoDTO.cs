/*
 * Takes a required agricultural-year id, a Safra string and an optional crop id.
 */
namespace DataTransfer.DTO
{
    public class FiltroDeProducaoPorTipoDTO
    {
        public int IdAnoAgricola { get; set; }

        public string Safra { get; set; }

        /// <summary>Nulo: todas as culturas.</summary>
        public int? IdCultura { get; set; }
    }
}
