// Stand-in base for the outside fuel servers (TortaRix, Nuntec), which are not here: a small HTTP
// server on loopback that checks the bearer token and answers from a file of fills.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs
{
    /// <summary>
    /// Inicia serves requests one at a time on a background thread until Dispose closes the
    /// listener. When Token is set, any Authorization header other than "Bearer " plus the token
    /// gets 401, and an exception in Atende becomes a 500.
    /// </summary>
    public abstract class ServidorDeAbastecimentos : IDisposable
    {
        private readonly HttpListener escuta = new HttpListener();

        public string Endereco { get; }
        public string Token { get; set; }

        protected ServidorDeAbastecimentos(int porta)
        {
            Endereco = "http://localhost:" + porta + "/";
            escuta.Prefixes.Add(Endereco);
        }

        public void Inicia()
        {
            escuta.Start();
            new Thread(() =>
            {
                while (escuta.IsListening)
                {
                    HttpListenerContext contexto;
                    try { contexto = escuta.GetContext(); }
                    catch (Exception) { return; }
                    try
                    {
                        var autorizacao = contexto.Request.Headers["Authorization"];
                        if (!string.IsNullOrEmpty(Token) && autorizacao != "Bearer " + Token)
                            Responde(contexto, 401, "{\"erro\":\"token inválido\"}");
                        else
                            Atende(contexto, contexto.Request.HttpMethod, contexto.Request.Url.AbsolutePath.Trim('/'));
                    }
                    catch (Exception ex)
                    {
                        Responde(contexto, 500, "{\"erro\":\"" + ex.Message.Replace("\"", "'") + "\"}");
                    }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Responde à requisição (método, caminho sem barras).</summary>
        protected abstract void Atende(HttpListenerContext contexto, string metodo, string caminho);

        protected static string Corpo(HttpListenerContext contexto)
        {
            using (var leitor = new StreamReader(contexto.Request.InputStream, Encoding.UTF8))
                return leitor.ReadToEnd();
        }

        protected static void Responde(HttpListenerContext contexto, int status, string json)
        {
            Console.WriteLine("{0:HH:mm:ss} {1} {2} -> {3}", DateTime.Now, contexto.Request.HttpMethod, contexto.Request.Url.PathAndQuery, status);
            var bytes = Encoding.UTF8.GetBytes(json);
            contexto.Response.StatusCode = status;
            contexto.Response.ContentType = "application/json; charset=utf-8";
            contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
            contexto.Response.Close();
        }

        public void Dispose()
        {
            escuta.Close();
        }
    }
}
