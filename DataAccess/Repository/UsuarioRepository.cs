/*
 * Looks users up by Id, by name, by name together with senha, or from the current session, and
 * saves them through the base Inclui.
 */
using System.Linq;
using DataAccess.Context;
using Domain.Administracao;

namespace DataAccess.Repository
{
    public class UsuarioRepository : BasicRepository<UsuarioBO>
    {
        public UsuarioRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public UsuarioBO Consulta(string nome)
        {
            return Linhas.FirstOrDefault(u => u.Nome == nome);
        }

        public UsuarioBO ConsultaUsuario(int id)
        {
            return ConsultaPorId(id);
        }

        public UsuarioBO ConsultaUsuario(string nome, string senha)
        {
            return Linhas.FirstOrDefault(u => u.Nome == nome && u.Senha == senha);
        }

        /// <summary>O usuário da sessão da unidade de trabalho.</summary>
        public UsuarioBO ConsultaUsuarioDaSessao()
        {
            // Without a session for WorkingUnit.SessionId the result is null; otherwise the user
            // is reread by Id, so the returned object comes from the repository rather than from
            // the session.
            var session = SessionController.GetSession(WorkingUnit.SessionId);
            return session == null ? null : ConsultaPorId(session.Usuario.Id);
        }

        public void SalvaUsuario(UsuarioBO usuario)
        {
            Inclui(usuario);
        }
    }
}
