using Newtonsoft.Json;
using RestSharp.Authenticators;
using RestSharp;

namespace LandeVo
{
    public class LandeVo
    {
        /// <summary>
        /// Throws when the request fails or the server answers an unsuccessful HTTP status; returns
        /// null when the reply body is empty, and throws JsonException when it is not valid JSON.
        /// </summary>
        public AbastecimentosResponseDTO ImportaAbastecimentos(string enderecoDoServidor, string token)
        {
            // Add JWT token to subsequent requests with Authenticator
            var options = new RestClientOptions(enderecoDoServidor)
            {
                Authenticator = new JwtAuthenticator(token)
            };

            using var client = new RestClient(options);
            var request = new RestRequest
            {
                Resource = "SvWebSincronizaAbastecimentos",
                Method = Method.Get
            };

            request.AddQueryParameter("formato", "json");

            // The start date and time are fixed here, so every call asks for the same window
            // whatever the caller wants.
            request.AddQueryParameter("data_inicio", "01/08/2026");
            request.AddQueryParameter("hora_inicio", "00:01");

            // Get throws when the request fails, so a refused pull ends the run before anything is
            // saved.
            RestResponse response = client.Get(request);
            return JsonConvert.DeserializeObject<AbastecimentosResponseDTO>(response.Content);
       
        }

        /// <summary>
        /// True only for a successful HTTP status; the body of the reply is not read.
        /// </summary>
        public bool EnviaStatus(string enderecoDoServidor, string token, AbastecimentosPayloadDTO payload)
        {
            var options = new RestClientOptions(enderecoDoServidor)
            {
                Authenticator = new JwtAuthenticator(token)
            };

            using var client = new RestClient(options);
            var request = new RestRequest
            {
                Resource = "SvWebInformaSincronismoAbastecimentos?formato=json"
            };

            request.AddHeader("Content-Type", "application/json");
            request.AddStringBody(JsonConvert.SerializeObject(payload), ContentType.Json);

            // Post throws when the request fails, so a false result only comes back if it returns
            // normally.
            RestResponse response = client.Post(request);

            return response.IsSuccessful;
        }
    }
} 
