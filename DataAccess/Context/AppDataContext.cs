/*
 * Opens a named database through BancoDeDadosEmMemoria, using settings that are read once and
 * shared by every context.
 */
using Stubs;

namespace DataAccess.Context
{
    /// <summary>
    /// Um banco de dados aberto; Connection.Database é o seu nome.
    /// </summary>
    public class AppDataContext
    {
        /// <summary>
        /// Shared by all contexts in the process.
        /// </summary>
        private static ContextParameters parameters;

        public static ContextParameters Parameters
        {
            // Read from configuration on first access and cached. Assigning replaces the cache,
            // and assigning null makes the next read load the configuration again.
            get { return parameters ?? (parameters = new ContextParametersService().Read()); }
            set { parameters = value; }
        }

        public Conexao Connection { get; }

        public BancoDeDadosEmMemoria Banco { get; }

        public AppDataContext(string nomeDoBanco)
        {
            Connection = new Conexao(nomeDoBanco);
            // The folder comes from Parameters, so building the first context also triggers the
            // configuration read.
            Banco = BancoDeDadosEmMemoria.Abre(Parameters.PastaDosBancosDeDados, nomeDoBanco);
        }

        public class Conexao
        {
            public string Database { get; }

            public Conexao(string database)
            {
                Database = database;
            }
        }
    }
}
