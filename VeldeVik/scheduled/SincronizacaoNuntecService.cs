/*
 * Pulls the fuelings list from the server set in ParametrosDeIntegracaoNuntec and runs it through
 * the steps of SincronizacaoTortaRixService. Everything happens in one WorkingUnit transaction
 * bound to the session. Fuelings are inserted first; then stock cards are fetched, locked and
 * written off, followed by accounting and the audit entry, and the EventoNuntecBO is saved last.
 * Stock events gathered along the way are published only after the commit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BusinessObjects.service;
using Constants.Constants;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Evento;
using Domain.Estoques;
using Domain.Nuntec;
using Domain.TortaRix;
using Infra.TypeExtension;
using LandeVo;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;

namespace VeldeVik.scheduled
{
    /// <summary>
    /// Sincronização dos abastecimentos (fuelings) do servidor Nuntec: monta os abastecimentos com o
    /// mesmo construtor da integração TortaRix (origem Nuntec; os já importados são ignorados), baixa
    /// os estoques pelas fichas, contabiliza o consumo, audita e grava um EventoNuntecBO com o que
    /// veio e o que falhou.
    /// </summary>
    public class SincronizacaoNuntecService
    {
        /// <summary>
        /// When isScheduled is true, the run depends on IsIntegracaoAtiva. A manual call with false
        /// runs even when the integration is inactive.
        /// </summary>
        public void Execute(Session session, bool isScheduled)
        {
            try
            {
                WorkingUnit.Init(session.SessionId);
                WorkingUnit.StartTransaction();

                var repositorio = new Repositorio();
                var tortaRix = new SincronizacaoTortaRixService();
                var locker = new FichaDeEstoqueLockControl();
                var eventosDeEstoque = new List<EventoBO>();
                // Starts empty so the unlock in the inner catch has a list to work on even when
                // extraiChaves itself throws.
                var chavesDasFichasDeEstoque = new List<FichaDeEstoqueBO.Chave>();

                var parametros = repositorio.ParametrosDeIntegracaoNuntec.ConsultaParametros();
                // Both early returns come before any write, and the finally block still ends the
                // WorkingUnit.
                if (parametros == null) { return; }
                if (isScheduled && (!parametros.IsIntegracaoAtiva)) { return; }

                // A failed request throws here; the outer catch rolls back and rethrows, so no
                // event is saved.
                var conteudo = importaAbastecimentos(parametros.EnderecoDoServidor, parametros.Token);
                // A body that deserializes to null, such as the literal null, becomes an empty
                // list, and the run still saves an event.
                var recebidos = JsonConvert.DeserializeObject<List<AbastecimentoNuntecDTO>>(conteudo) ?? new List<AbastecimentoNuntecDTO>();
                // The payload list starts empty and is read back after Build as the status list
                // counted below.
                var envelope = new AbastecimentosEnvelopeDTO()
                {
                    AbastecimentosResponse = new AbastecimentosResponseDTO { Abastecimentos = recebidos.Select(converte).ToList() },
                    AbastecimentosPayload = new AbastecimentosPayloadDTO { Abastecimentos = new List<AbastecimentoStatusDTO>() }
                };
                var abastecimentos = new AbastecimentoDeCombustivelBuilder(repositorio).Build(envelope, OrigensDeAbastecimentos.Nuntec);
                // These are inserted in the open transaction, so a later rollback discards them
                // too.
                repositorio.AbastecimentosDeCombustiveis.IncluiAbastecimentos(abastecimentos);
                repositorio.SubmitChanges();

                var status = envelope.AbastecimentosPayload.Abastecimentos;
                var evento = new EventoNuntecBO
                {
                    Dados = recebidos.Any() ? conteudo : "Sem dados",
                    DataEHora = DateTime.Now,
                    Origem = OrigensDeEventosNuntec.fuelings,
                    NumeroDeItens = recebidos.Count
                };

                // When nothing was built, the stock and accounting steps are skipped, but the
                // event is still saved.
                if (abastecimentos.Any())
                {
                    try
                    {
                        chavesDasFichasDeEstoque = tortaRix.extraiChaves(abastecimentos);
                        // Cards are fetched from the earliest DataReferencia; for example,
                        // fuelings referenced on days 3 and 5 load cards from day 3.
                        var fichasDeEstoque = tortaRix.recuperaFichasDeEstoque(repositorio, locker, chavesDasFichasDeEstoque, abastecimentos.Min(a => a.DataReferencia));
                        var baixasDeEstoqueDic = tortaRix.baixaEstoques(repositorio, locker, fichasDeEstoque, abastecimentos, eventosDeEstoque);
                        // The cards are unlocked right after the write-offs, before accounting, so
                        // they are not held during contabiliza.
                        locker.DesbloqueiaFichas(chavesDasFichasDeEstoque);
                        tortaRix.contabiliza(repositorio, parametros, abastecimentos, baixasDeEstoqueDic);
                        new TransacaoRealizadaService().Salva(session.SessionId, "ABASTECIMENTOS", "INCLUSÃO", abastecimentos.Select(a => a.Id));
                    }
                    catch (Exception ex)
                    {
                        // Nothing of the batch is kept: the event records the failure alone.
                        locker.DesbloqueiaFichas(chavesDasFichasDeEstoque);
                        // The rollback also drops the inserted fuelings. A fresh transaction is
                        // opened only to save the failure event, NumeroDeExcecoes is 1 whatever
                        // the batch size, and the gathered stock events are never published.
                        WorkingUnit.RollbackTransaction();
                        WorkingUnit.StartTransaction();
                        evento.Excecoes = ex.Message;
                        evento.NumeroDeExcecoes = 1;
                        repositorio.EventosNuntec.SalvaEvento(evento);
                        repositorio.SubmitChanges();
                        WorkingUnit.CommitTransaction();
                        return;
                    }
                }

                // For example, 5 statuses with 2 MotivoErro values give 3 successes, 2 exceptions
                // and the two reasons joined by CRLF. With no reasons, Excecoes is null.
                var comErro = status.Where(a => !string.IsNullOrWhiteSpace(a.MotivoErro)).ToList();
                evento.Excecoes = comErro.Any() ? comErro.Select(e => e.MotivoErro).ToSeparatedString("\r\n") : null;
                evento.NumeroDeSucessos = status.Count - comErro.Count;
                evento.NumeroDeExcecoes = comErro.Count;
                repositorio.EventosNuntec.SalvaEvento(evento);
                repositorio.SubmitChanges();

                WorkingUnit.CommitTransaction();
                // Published only after the commit and with the database name, so a rolled-back run
                // publishes nothing.
                EventosService.IncluiEventos(WorkingUnit.DatabaseName, eventosDeEstoque);
            }
            catch (Exception ex)
            {
                WorkingUnit.RollbackTransaction();
                // Callers receive a plain Exception that carries only the original message.
                throw new Exception(ex.Message);
            }
            finally
            {
                WorkingUnit.FinalizeWork();
            }
        }

        /// <summary>O corpo de GET {servidor}/fuelings, com o token no cabeçalho Authorization.</summary>
        private static string importaAbastecimentos(string enderecoDoServidor, string token)
        {
            // JwtAuthenticator sends the token as a Bearer value in the Authorization header.
            var client = new RestClient(new RestClientOptions(enderecoDoServidor) { Authenticator = new JwtAuthenticator(token) });
            var response = client.Execute(new RestRequest(OrigensDeEventosNuntec.fuelings, Method.Get));
            // IsSuccessful needs a completed response with a 2xx status. A connection failure
            // reports status 0 with ErrorMessage, while an HTTP error falls back to the body text.
            if (!response.IsSuccessful)
                throw new Exception(string.Format("Servidor Nuntec: {0} {1}", (int)response.StatusCode, response.ErrorMessage ?? response.Content));
            return response.Content;
        }

        private static LandeVo.AbastecimentoDTO converte(AbastecimentoNuntecDTO a)
        {
            // Dates and numbers use the invariant culture; for example, a start at 14:05 gives
            // HoraInicio "14:05", and a volume of 12.5 gives "12.5". A missing nested object gives
            // a DTO with null fields rather than a null DTO.
            return new LandeVo.AbastecimentoDTO
            {
                Id = a.Id,
                DataInicio = a.DataInicio.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                HoraInicio = a.DataInicio.ToString("HH:mm", CultureInfo.InvariantCulture),
                Volume = a.Volume.ToString(CultureInfo.InvariantCulture),
                Odometro = a.Odometro?.ToString(CultureInfo.InvariantCulture),
                Horimetro = a.Horimetro?.ToString(CultureInfo.InvariantCulture),
                Posto = new LandeVo.PostoDTO { Codigo = a.Posto?.Codigo, Nome = a.Posto?.Nome },
                Combustivel = new LandeVo.CombustivelDTO { Codigo = a.Combustivel?.Codigo, Descricao = a.Combustivel?.Nome },
                Veiculo = new LandeVo.VeiculoDTO { Codigo = a.Veiculo?.Codigo, Nome = a.Veiculo?.Nome },
                Motorista = new LandeVo.MotoristaDTO { Nome = a.Motorista?.Nome }
            };
        }
    }
}
