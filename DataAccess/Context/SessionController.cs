/*
 * Keeps every open session in one process-wide dictionary keyed by session id, shared by all
 * threads and guarded by locking the dictionary itself. CreateSession adds an entry, the
 * GetSession overloads and GetMobileSessions look entries up, and RemoveSession drops one. Nothing
 * here expires sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain.Administracao;
using Domain.dto;

namespace DataAccess.Context
{
    /// <summary>
    /// Sessões abertas, guardadas em memória.
    /// </summary>
    public static class SessionController
    {
        private static readonly Dictionary<string, Session> Sessoes = new Dictionary<string, Session>();

        public static Session CreateSession(string nomeDoBanco, UsuarioBO usuario, CredenciaisDeUsuario credenciais)
        {
            // The id is a new Guid in "N" format: 32 hex digits without hyphens. Null credentials
            // leave NomeDoComputadorCliente null, which keeps the session out of
            // GetMobileSessions.
            var session = new Session
            {
                SessionId = Guid.NewGuid().ToString("N"),
                NomeDoBancoDeDados = nomeDoBanco,
                Usuario = usuario,
                NomeDoComputadorCliente = credenciais?.NomeDoComputadorCliente,
                NumeroDeLogins = 1
            };
            lock (Sessoes)
                Sessoes[session.SessionId] = session;
            return session;
        }

        public static Session GetSession(string sessionId)
        {
            // A null id returns null instead of reaching the dictionary, which would throw on a
            // null key.
            lock (Sessoes)
                return sessionId != null && Sessoes.TryGetValue(sessionId, out var session) ? session : null;
        }

        public static Session GetSession(string nomeDoBanco, int idUsuario)
        {
            // Returns the first match in the dictionary's enumeration, with no defined order among
            // several sessions of the same user and database. A session with a null Usuario throws
            // here.
            lock (Sessoes)
                return Sessoes.Values.FirstOrDefault(s => s.NomeDoBancoDeDados == nomeDoBanco && s.Usuario.Id == idUsuario);
        }

        /// <summary>As sessões do usuário no banco abertas por um dispositivo (com o nome do computador cliente).</summary>
        public static List<Session> GetMobileSessions(string nomeDoBanco, int idUsuario)
        {
            lock (Sessoes)
                return Sessoes.Values.Where(s => s.NomeDoBancoDeDados == nomeDoBanco && s.Usuario.Id == idUsuario && s.NomeDoComputadorCliente != null).ToList();
        }

        public static void ValidateSession(string sessionId)
        {
            if (GetSession(sessionId) == null)
                throw new InvalidOperationException("Sessão inválida ou expirada!");
        }

        public static void RemoveSession(Session session)
        {
            // An unknown id does nothing; a null session throws NullReferenceException.
            lock (Sessoes)
                Sessoes.Remove(session.SessionId);
        }
    }
}
