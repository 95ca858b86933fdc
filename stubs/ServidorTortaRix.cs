// Stand-in for the TortaRix fuel server (outside system, not here). GET SvWebSincronizaAbastecimentos
// serves the fills of its file ({"token": ..., "abastecimentos": [...]}, the server's own JSON shape) that
// were not acknowledged yet; POST SvWebInformaSincronismoAbastecimentos records the statuses posted
// ({"abastecimentos":[{"id","status","motivo_erro"}]}) in the acknowledgements file, with the time received.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    /// <summary>
    /// Atende locks on the instance and rereads both files on every request, so fills acknowledged
    /// by POST drop out of the next GET whatever status they carry. The token is read from the
    /// fills file only once, when the server is constructed.
    /// </summary>
    public class ServidorTortaRix : ServidorDeAbastecimentos
    {
        private readonly string arquivoDeAbastecimentos;
        private readonly string arquivoDeConfirmacoes;

        public ServidorTortaRix(int porta, string arquivoDeAbastecimentos, string arquivoDeConfirmacoes) : base(porta)
        {
            this.arquivoDeAbastecimentos = arquivoDeAbastecimentos;
            this.arquivoDeConfirmacoes = arquivoDeConfirmacoes;
            Token = (string)JObject.Parse(File.ReadAllText(arquivoDeAbastecimentos))["token"];
        }

        /// <summary>As confirmações recebidas até agora.</summary>
        public List<JObject> Confirmacoes
        {
            get { return File.Exists(arquivoDeConfirmacoes) ? JsonConvert.DeserializeObject<List<JObject>>(File.ReadAllText(arquivoDeConfirmacoes)) : new List<JObject>(); }
        }

        protected override void Atende(HttpListenerContext contexto, string metodo, string caminho)
        {
            lock (this)
            {
                var confirmacoes = Confirmacoes;
                if (metodo == "GET" && caminho == "SvWebSincronizaAbastecimentos")
                {
                    var confirmados = new HashSet<string>(confirmacoes.Select(c => (string)c["id"]));
                    var abastecimentos = ((JArray)JObject.Parse(File.ReadAllText(arquivoDeAbastecimentos))["abastecimentos"])
                        .Where(a => !confirmados.Contains((string)a["id"])).ToList();
                    Responde(contexto, 200, new JObject
                    {
                        ["abastecimentos"] = new JArray(abastecimentos),
                        ["status"] = new JObject { ["codigo"] = "0", ["mensagem"] = abastecimentos.Count + " abastecimento(s)" }
                    }.ToString());
                }
                else if (metodo == "POST" && caminho == "SvWebInformaSincronismoAbastecimentos")
                {
                    var recebidas = (JArray)JObject.Parse(Corpo(contexto))["abastecimentos"];
                    foreach (JObject recebida in recebidas)
                    {
                        recebida["recebido_em"] = DateTime.Now.ToString("s");
                        confirmacoes.Add(recebida);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(arquivoDeConfirmacoes)));
                    File.WriteAllText(arquivoDeConfirmacoes, JsonConvert.SerializeObject(confirmacoes, Formatting.Indented));
                    Responde(contexto, 200, "{\"status\":{\"codigo\":\"0\",\"mensagem\":\"" + recebidas.Count + " status recebido(s)\"}}");
                }
                else
                    Responde(contexto, 404, "{\"erro\":\"rota desconhecida\"}");
            }
        }
    }
}
