/*
 * Gives each test its own freshly named database. The constructor creates the database with one
 * user outside any session, then opens a session for that user. Le runs work inside that session
 * and always closes the unit of work, even when the action throws.
 */
using System;
using System.IO;
using DataAccess.Context;
using Domain.Administracao;

namespace Tests
{
    /// <summary>
    /// Abre um banco vazio e novo para o teste, com um usuário e a sua sessão.
    /// </summary>
    public class BancoDeTeste : IDisposable
    {
        /// <summary>
        /// The Guid in N format gives every instance a distinct database name, so tests never share
        /// data.
        /// </summary>
        public string Nome { get; } = "TESTE_" + Guid.NewGuid().ToString("N");
        public UsuarioBO Usuario { get; }
        public Session Sessao { get; }

        static BancoDeTeste()
        {
            // Runs once before the first instance and points database storage to a folder under
            // the system temp path.
            AppDataContext.Parameters = new ContextParameters { PastaDosBancosDeDados = Path.Combine(Path.GetTempPath(), "veldevik-testes") };
        }

        public BancoDeTeste()
        {
            WorkingUnit.InitWithoutSession(Nome);
            try
            {
                var repositorio = new Repositorio();
                Usuario = new UsuarioBO { Nome = "TESTE", Senha = "x" };
                repositorio.Usuarios.SalvaUsuario(Usuario);
                repositorio.SubmitChanges();
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
            // Created only after the user is saved and the unit of work finalized, so the session
            // refers to a stored user.
            Sessao = SessionController.CreateSession(Nome, Usuario, null);
        }

        /// <summary>Executa a ação dentro de uma unidade de trabalho da sessão.</summary>
        public T Le<T>(Func<Repositorio, T> acao)
        {
            WorkingUnit.Init(Sessao.SessionId);
            try
            {
                return acao(new Repositorio());
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        public void Dispose()
        {
            SessionController.RemoveSession(Sessao);
        }
    }
}
