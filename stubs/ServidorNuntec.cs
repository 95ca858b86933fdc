// Stand-in for the Nuntec fuel server (outside system, not here). GET fuelings serves the fuellings of its
// file ({"token": ..., "fuelings": [...]}, each with id, start_date, volume, odometer, hourmeter and the
// codes of station, fuel and vehicle); the client skips the ones it already imported.
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class ServidorNuntec : ServidorDeAbastecimentos
    {
        private readonly string arquivoDeAbastecimentos;

        public ServidorNuntec(int porta, string arquivoDeAbastecimentos) : base(porta)
        {
            this.arquivoDeAbastecimentos = arquivoDeAbastecimentos;
            Token = (string)JObject.Parse(File.ReadAllText(arquivoDeAbastecimentos))["token"];
        }

        protected override void Atende(HttpListenerContext contexto, string metodo, string caminho)
        {
            if (metodo == "GET" && caminho == "fuelings")
                Responde(contexto, 200, JObject.Parse(File.ReadAllText(arquivoDeAbastecimentos))["fuelings"].ToString());
            else
                Responde(contexto, 404, "{\"erro\":\"rota desconhecida\"}");
        }
    }
}
