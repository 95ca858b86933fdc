/*
 * Maps the JSON of one fueling returned by an external server onto C# properties through
 * Newtonsoft.Json's JsonProperty names, with station, fuel, vehicle and driver each nested as a
 * code and name pair.
 */
using System;
using Newtonsoft.Json;

namespace DataTransfer.DTO
{
    /// <summary>Um abastecimento (fueling) como o servidor Nuntec o devolve.</summary>
    public class AbastecimentoNuntecDTO
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("start_date")]
        public DateTime DataInicio { get; set; }

        [JsonProperty("volume")]
        public decimal Volume { get; set; }

        /// <summary>
        /// Nullable, so a JSON null here deserializes as null; a null for Volume, which is not
        /// nullable, would make deserialization fail.
        /// </summary>
        [JsonProperty("odometer")]
        public decimal? Odometro { get; set; }

        [JsonProperty("hourmeter")]
        public decimal? Horimetro { get; set; }

        [JsonProperty("station")]
        public CodigoDTO Posto { get; set; }

        [JsonProperty("fuel")]
        public CodigoDTO Combustivel { get; set; }

        [JsonProperty("vehicle")]
        public CodigoDTO Veiculo { get; set; }

        [JsonProperty("driver")]
        public CodigoDTO Motorista { get; set; }

        public class CodigoDTO
        {
            [JsonProperty("code")]
            public string Codigo { get; set; }

            [JsonProperty("name")]
            public string Nome { get; set; }
        }
    }
}
