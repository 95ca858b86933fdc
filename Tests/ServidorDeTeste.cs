using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DataTransfer.DTO;
using Newtonsoft.Json;
using VeldeVik;

namespace Tests
{
    /// <summary>
    /// Os hosts do programa, abertos uma vez com Program.AbreServicos numa porta livre de loopback.
    /// </summary>
    public static class ServidorDeTeste
    {
        private static readonly Lazy<string> Endereco = new Lazy<string>(() =>
        {
            var escuta = new TcpListener(IPAddress.Loopback, 0);
            escuta.Start();
            var porta = ((IPEndPoint)escuta.LocalEndpoint).Port;
            escuta.Stop();
            var endereco = "http://localhost:" + porta + "/";
            Program.AbreServicos(endereco);
            return endereco;
        });

        public static string EnderecoBase
        {
            get { return Endereco.Value; }
        }

        /// <summary>POST do corpo em JSON a {Serviço}.svc/{caminho}.</summary>
        public static ApiResponseDTO Posta(string servico, string caminho, object corpo)
        {
            using (var cliente = new WebClient { Encoding = Encoding.UTF8 })
            {
                cliente.Headers[HttpRequestHeader.ContentType] = "application/json";
                return JsonConvert.DeserializeObject<ApiResponseDTO>(cliente.UploadString(Endereco.Value + servico + ".svc/" + caminho, JsonConvert.SerializeObject(corpo)));
            }
        }

        /// <summary>GET de {Serviço}.svc/{caminho}.</summary>
        public static ApiResponseDTO Le(string servico, string caminho)
        {
            using (var cliente = new WebClient { Encoding = Encoding.UTF8 })
                return JsonConvert.DeserializeObject<ApiResponseDTO>(cliente.DownloadString(Endereco.Value + servico + ".svc/" + caminho));
        }

        /// <summary>Os Dados de uma resposta de sucesso; uma resposta de erro falha com a sua Mensagem.</summary>
        public static T Dados<T>(this ApiResponseDTO resposta)
        {
            if (!resposta.IsSucesso)
                throw new InvalidOperationException(resposta.Mensagem);
            return JsonConvert.DeserializeObject<T>(resposta.Dados);
        }
    }
}
