/*
 * Ties each thread to at most one open database context, one session id and one transaction, all
 * held in thread-static fields so threads never see each other's state. Init or InitWithoutSession
 * opens the context, or reopens it with a nesting count, and locks its Banco. Every opening needs
 * a matching FinalizeWork on the same thread. Only the last FinalizeWork rolls back an uncommitted
 * transaction, clears the context and releases the lock. A transaction is a snapshot taken by
 * Banco.Copia and put back by Banco.Restaura.
 */
using System;
using System.Threading;

namespace DataAccess.Context
{
    /// <summary>
    /// Unidade de trabalho da thread: o banco aberto, a sessão e a transação em curso.
    /// Um banco é usado por uma unidade de trabalho de cada vez.
    /// </summary>
    public static class WorkingUnit
    {
        [ThreadStatic] private static AppDataContext contexto;
        [ThreadStatic] private static string sessionId;
        [ThreadStatic] private static string copiaDaTransacao;
        /// <summary>
        /// Nesting depth: calling Init twice and FinalizeWork once leaves the context open at depth
        /// 1.
        /// </summary>
        [ThreadStatic] private static int aberturas;

        public static string SessionId
        {
            get { return sessionId; }
        }

        public static string DatabaseName
        {
            get { return contexto?.Connection.Database; }
        }

        public static bool IsTransacaoAberta
        {
            get { return copiaDaTransacao != null; }
        }

        public static void Init(string idDaSessao)
        {
            var session = SessionController.GetSession(idDaSessao);
            if (session == null)
                throw new InvalidOperationException("Sessão inválida ou expirada!");
            InitWithoutSession(session.NomeDoBancoDeDados);
            sessionId = idDaSessao;
        }

        public static void InitWithoutSession(string nomeDoBanco)
        {
            // The same database name reuses the open context; a different name throws before
            // anything changes.
            if (contexto != null && contexto.Connection.Database != nomeDoBanco)
                throw new InvalidOperationException("Já há outro banco de dados aberto nesta unidade de trabalho.");
            var novo = contexto ?? new AppDataContext(nomeDoBanco);
            // The Banco lock is taken only on the first opening, so nested openings on the same
            // thread do not enter it again. The single Monitor.Exit in FinalizeWork balances it,
            // and another thread entering on the same Banco object waits until then.
            if (aberturas == 0)
                Monitor.Enter(novo.Banco);
            contexto = novo;
            aberturas++;
        }

        public static AppDataContext GetDb()
        {
            if (contexto == null)
                throw new InvalidOperationException("Nenhum banco de dados aberto.");
            return contexto;
        }

        public static void StartTransaction()
        {
            // A second StartTransaction keeps the first snapshot, so a rollback returns to the
            // outermost start.
            if (copiaDaTransacao == null)
                copiaDaTransacao = GetDb().Banco.Copia();
        }

        public static void CommitTransaction()
        {
            // Saves even when no transaction was started.
            GetDb().Banco.Salva();
            copiaDaTransacao = null;
        }

        public static void RollbackTransaction()
        {
            if (copiaDaTransacao == null)
                return;
            GetDb().Banco.Restaura(copiaDaTransacao);
            copiaDaTransacao = null;
        }

        /// <summary>Fecha a unidade de trabalho, desfazendo a transação que não foi confirmada.</summary>
        public static void FinalizeWork()
        {
            if (contexto == null)
                return;
            // Closing more times than opened is harmless, because a null contexto returns first.
            if (--aberturas > 0)
                return;
            RollbackTransaction();
            var banco = contexto.Banco;
            contexto = null;
            sessionId = null;
            Monitor.Exit(banco);
        }
    }
}
