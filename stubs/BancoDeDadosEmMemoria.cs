// Stand-in for SQL Server: SQL Server is not available here. A named database is a set of
// tables (one list per entity type) kept in memory and saved as one JSON file in the databases
// folder; it can copy itself and restore the copy, which is how transactions are rolled back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class BancoDeDadosEmMemoria
    {
        private static readonly Dictionary<string, BancoDeDadosEmMemoria> Abertos = new Dictionary<string, BancoDeDadosEmMemoria>();

        private static readonly JsonSerializerSettings Configuracao = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        private readonly string arquivo;
        private Dictionary<string, JArray> guardadas = new Dictionary<string, JArray>();
        private readonly Dictionary<string, IList> tabelas = new Dictionary<string, IList>();

        public string Nome { get; }

        private BancoDeDadosEmMemoria(string pasta, string nome)
        {
            Nome = nome;
            arquivo = Path.Combine(pasta, nome + ".json");
            var exemplo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, nome + ".json");
            var origem = File.Exists(arquivo) ? arquivo : exemplo;
            if (File.Exists(origem))
                guardadas = JsonConvert.DeserializeObject<Dictionary<string, JArray>>(File.ReadAllText(origem)) ?? guardadas;
        }

        /// <summary>The database named, loaded once from its file in the folder; with no file there, from the
        /// sample of that name beside the program (stubs/*.json), else empty.</summary>
        public static BancoDeDadosEmMemoria Abre(string pasta, string nome)
        {
            lock (Abertos)
            {
                var chave = Path.GetFullPath(pasta) + "|" + nome;
                if (!Abertos.TryGetValue(chave, out var banco))
                {
                    banco = new BancoDeDadosEmMemoria(pasta, nome);
                    Abertos[chave] = banco;
                }
                return banco;
            }
        }

        /// <summary>The rows of one entity type; the list itself is the table.</summary>
        public List<T> Tabela<T>()
        {
            var nome = typeof(T).FullName;
            if (!tabelas.TryGetValue(nome, out var tabela))
            {
                tabela = guardadas.TryGetValue(nome, out var linhas)
                    ? linhas.ToObject<List<T>>(JsonSerializer.Create(Configuracao))
                    : new List<T>();
                tabelas[nome] = tabela;
            }
            return (List<T>)tabela;
        }

        /// <summary>The whole database as JSON text.</summary>
        public string Copia()
        {
            var todas = new Dictionary<string, JArray>(guardadas);
            foreach (var tabela in tabelas)
                todas[tabela.Key] = JArray.FromObject(tabela.Value, JsonSerializer.Create(Configuracao));
            return JsonConvert.SerializeObject(todas, Formatting.Indented);
        }

        /// <summary>Puts back the state of a copy; rows read before are no longer the tables' rows.</summary>
        public void Restaura(string copia)
        {
            guardadas = JsonConvert.DeserializeObject<Dictionary<string, JArray>>(copia);
            tabelas.Clear();
        }

        public void Salva()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(arquivo));
            File.WriteAllText(arquivo, Copia());
        }
    }
}
