/*
 * Describes the JSON reply that ImportaAbastecimentos deserializes: a list of AbastecimentoDTO
 * records plus a StatusDTO carrying a code and a message. Nested objects hang off each record, and
 * Newtonsoft.Json fills every property from the key named in its JsonProperty attribute. Every
 * leaf value is a string, so no dates, numbers or flags are parsed during deserialization, and a
 * key missing from the reply leaves its property null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LandeVo
{
    public class AbastecimentosResponseDTO
    {
        [JsonProperty("abastecimentos")]
        public List<AbastecimentoDTO> Abastecimentos { get; set; }

        /// <summary>
        /// The status block arrives alongside the records, so callers can read the code and message
        /// even when Abastecimentos is null or empty.
        /// </summary>
        [JsonProperty("status")]
        public StatusDTO Status { get; set; }
    }

    public class AbastecimentoDTO
    {
        /// <summary>
        /// Start and end are each split into a date field and a separate time field (data_inicio
        /// with hora_inicio, data_fim with hora_fim), and nothing here combines them.
        /// </summary>
        [JsonProperty("data_inicio")]
        public string DataInicio { get; set; }

        [JsonProperty("sequencial")]
        public string Sequencial { get; set; }

        [JsonProperty("horimetro")]
        public string Horimetro { get; set; }

        [JsonProperty("posto")]
        public PostoDTO Posto { get; set; }

        [JsonProperty("data_fim")]
        public string DataFim { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("hora_fim")]
        public string HoraFim { get; set; }

        [JsonProperty("veiculo")]
        public VeiculoDTO Veiculo { get; set; }

        /// <summary>
        /// Both volume and volume_fixed are kept as raw strings, so any number format the server
        /// sends passes through unchanged.
        /// </summary>
        [JsonProperty("volume_fixed")]
        public string VolumeFixed { get; set; }

        [JsonProperty("combustivel")]
        public CombustivelDTO Combustivel { get; set; }

        [JsonProperty("hora_inicio")]
        public string HoraInicio { get; set; }

        [JsonProperty("volume")]
        public string Volume { get; set; }

        [JsonProperty("odometro")]
        public string Odometro { get; set; }

        [JsonProperty("motorista")]
        public MotoristaDTO Motorista { get; set; }

        [JsonProperty("chave_nfe")]
        public string ChaveNfe { get; set; }
    }

    public class PostoDTO
    {
        [JsonProperty("codigo")]
        public string Codigo { get; set; }

        [JsonProperty("nome")]
        public string Nome { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }
    }

    public class VeiculoDTO
    {
        [JsonProperty("codigo")]
        public string Codigo { get; set; }

        [JsonProperty("nome")]
        public string Nome { get; set; }

        /// <summary>
        /// The flag fields usa_odometro and usa_horimetro stay strings, so a reply value is kept
        /// verbatim rather than converted to bool.
        /// </summary>
        [JsonProperty("usa_odometro")]
        public string UsaOdometro { get; set; }

        [JsonProperty("modelo")]
        public string Modelo { get; set; }

        [JsonProperty("usa_horimetro")]
        public string UsaHorimetro { get; set; }

        /// <summary>
        /// The decimal-place count is also a string; it must be converted before it can be used in
        /// arithmetic.
        /// </summary>
        [JsonProperty("casas_decimais_horimetro")]
        public string CasasDecimaisHorimetro { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("placa")]
        public string Placa { get; set; }
    }

    public class CombustivelDTO
    {
        [JsonProperty("codigo")]
        public string Codigo { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("descricao")]
        public string Descricao { get; set; }
    }

    public class MotoristaDTO
    {
        [JsonProperty("codigo")]
        public string Codigo { get; set; }

        [JsonProperty("cpf")]
        public string Cpf { get; set; }

        [JsonProperty("nome")]
        public string Nome { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }
    }

    public class StatusDTO
    {
        [JsonProperty("codigo")]
        public string Codigo { get; set; }

        [JsonProperty("mensagem")]
        public string Mensagem { get; set; }
    }
}
