/*
 * Checks the data layer on its own: the WorkingUnit transaction cycle, the numbering of new rows,
 * session validation and the audit writer.
 */
using System;
using System.Linq;
using BusinessObjects.service;
using DataAccess.Context;
using Domain.Administracao;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit creates one instance per test, so each test gets a fresh BancoDeTeste, disposed
    /// afterwards.
    /// </summary>
    public class InfraestruturaTests : IDisposable
    {
        private readonly BancoDeTeste banco = new BancoDeTeste();

        public void Dispose()
        {
            banco.Dispose();
        }

        [Fact]
        public void TransacaoConfirmadaGravaEDesfeitaVolta()
        {
            // Init binds the unit of work to the session, and the FinalizeWork in finally runs
            // even if a save throws.
            WorkingUnit.Init(banco.Sessao.SessionId);
            try
            {
                WorkingUnit.StartTransaction();
                var repositorio = new Repositorio();
                repositorio.Usuarios.SalvaUsuario(new UsuarioBO { Nome = "CONFIRMADO" });
                repositorio.SubmitChanges();
                WorkingUnit.CommitTransaction();

                WorkingUnit.StartTransaction();
                repositorio.Usuarios.SalvaUsuario(new UsuarioBO { Nome = "DESFEITO" });
                repositorio.SubmitChanges();
                // The rolled-back user must not be kept, even though SubmitChanges had already
                // run.
                WorkingUnit.RollbackTransaction();

                WorkingUnit.StartTransaction();
                // This third transaction is started but never committed, and after FinalizeWork
                // the user is not found.
                repositorio.Usuarios.SalvaUsuario(new UsuarioBO { Nome = "NAO CONFIRMADO" });
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
            Assert.NotNull(banco.Le(r => r.Usuarios.Consulta("CONFIRMADO")));
            Assert.Null(banco.Le(r => r.Usuarios.Consulta("DESFEITO")));
            Assert.Null(banco.Le(r => r.Usuarios.Consulta("NAO CONFIRMADO")));
        }

        [Fact]
        public void NovaLinhaRecebeMaiorIdMaisUm()
        {
            // Both users are saved before any SubmitChanges, so the second id allows for the first
            // pending row: the test user's id plus one, then plus two.
            var ids = banco.Le(r =>
            {
                var a = new UsuarioBO { Nome = "A" };
                var b = new UsuarioBO { Nome = "B" };
                r.Usuarios.SalvaUsuario(a);
                r.Usuarios.SalvaUsuario(b);
                return new[] { a.Id, b.Id };
            });
            Assert.Equal(new[] { banco.Usuario.Id + 1, banco.Usuario.Id + 2 }, ids);
        }

        [Fact]
        public void SessaoDesconhecidaERecusada()
        {
            // An unknown session is refused both by validation and when a unit is started with it.
            Assert.ThrowsAny<Exception>(() => SessionController.ValidateSession("nao-existe"));
            Assert.ThrowsAny<Exception>(() => WorkingUnit.Init("nao-existe"));
            WorkingUnit.FinalizeWork();
            // The last call has no assertion: it passes as long as the valid session does not
            // throw.
            SessionController.ValidateSession(banco.Sessao.SessionId);
        }

        [Fact]
        public void AuditoriaGravaUsuarioModuloEIds()
        {
            WorkingUnit.Init(banco.Sessao.SessionId);
            try
            {
                WorkingUnit.StartTransaction();
                // Saving ids {3, 4} stores the session's user, the module, the operation and the
                // ids joined as "3,4".
                new TransacaoRealizadaService().Salva(banco.Sessao.SessionId, "LOTES DE ESTOQUE", "EXCLUSÃO", new[] { 3, 4 });
                WorkingUnit.CommitTransaction();
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
            var linha = banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<TransacaoRealizadaBO>().Single());
            Assert.Equal(banco.Usuario.Id, linha.IdUsuario);
            Assert.Equal("LOTES DE ESTOQUE", linha.Modulo);
            Assert.Equal("EXCLUSÃO", linha.Operacao);
            Assert.Equal("3,4", linha.Ids);
        }
    }
}
