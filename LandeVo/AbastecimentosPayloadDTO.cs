/*
 * Defines the JSON body that reports a status and an optional error reason for each record id,
 * with each property written under the key named in its JsonProperty attribute.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LandeVo
{
    public class AbastecimentosPayloadDTO
    {
        [JsonProperty("abastecimentos")]
        public List<AbastecimentoStatusDTO> Abastecimentos { get; set; }
    }

    public class AbastecimentoStatusDTO
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; } // SUCESSO | ERRO | PENDENTE | REVERTIDO

        [JsonProperty("motivo_erro")]
        public string MotivoErro { get; set; }
    }
}
