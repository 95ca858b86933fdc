/*
 * Writes one audit row per call. The id-based overloads join ids into a string and pass them, with
 * the session id, to a private Salva. The credentials overload builds the row directly. Both
 * routes end in Grava, which stamps the time and submits through a new Repositorio of its own.
 */
using System;
using System.Collections.Generic;
using DataAccess.Context;
using Domain.Administracao;
using Domain.dto;

namespace BusinessObjects.service
{
    /// <summary>
    /// Auditoria: grava uma linha por operação no banco da unidade de trabalho, dentro da transação aberta.
    /// </summary>
    public class TransacaoRealizadaService
    {
        public void Salva(string sessionId, string modulo, string operacao)
        {
            // The cast selects the private string overload; a bare null would match both it and
            // the IEnumerable<int> overloads.
            Salva(sessionId, modulo, operacao, (string)null, null);
        }

        public void Salva(string sessionId, string modulo, string operacao, int id)
        {
            Salva(sessionId, modulo, operacao, id.ToString(), null);
        }

        public void Salva(string sessionId, string modulo, string operacao, int id, string complemento)
        {
            Salva(sessionId, modulo, operacao, id.ToString(), complemento);
        }

        public void Salva(string sessionId, string modulo, string operacao, IEnumerable<int> ids)
        {
            // Ids are joined with commas, so 4 and 9 become "4,9"; an empty sequence gives an
            // empty string.
            Salva(sessionId, modulo, operacao, string.Join(",", ids), null);
        }

        public void Salva(string sessionId, string modulo, string operacao, IEnumerable<int> ids, string complemento)
        {
            Salva(sessionId, modulo, operacao, string.Join(",", ids), complemento);
        }

        /// <summary>
        /// Unlike the session overloads, this one records the client IP but no user id.
        /// </summary>
        public void Salva(CredenciaisDeUsuario credenciais, string modulo, string operacao, string complemento)
        {
            Grava(new TransacaoRealizadaBO
            {
                NomeDoUsuario = credenciais.NomeDoUsuario,
                NomeDoComputadorCliente = credenciais.NomeDoComputadorCliente,
                EnderecoIpDoComputadorCliente = credenciais.EnderecoIpDoComputadorCliente,
                Modulo = modulo,
                Operacao = operacao,
                Complemento = complemento
            });
        }

        private void Salva(string sessionId, string modulo, string operacao, string ids, string complemento)
        {
            // When no session is found, the user and computer fields stay null and the row is
            // still written.
            var session = SessionController.GetSession(sessionId);
            Grava(new TransacaoRealizadaBO
            {
                IdUsuario = session?.Usuario.Id,
                NomeDoUsuario = session?.Usuario.Nome,
                NomeDoComputadorCliente = session?.NomeDoComputadorCliente,
                Modulo = modulo,
                Operacao = operacao,
                Ids = ids,
                Complemento = complemento
            });
        }

        private void Grava(TransacaoRealizadaBO transacao)
        {
            // Every overload is timestamped here, at write time.
            transacao.DataEHora = DateTime.Now;
            var repositorio = new Repositorio();
            repositorio.TransacoesRealizadas.Salva(transacao);
            repositorio.SubmitChanges();
        }
    }
}
