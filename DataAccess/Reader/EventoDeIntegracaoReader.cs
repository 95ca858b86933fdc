/*
 * Reads the log of one integration's runs, generic over the stored event type. ListaArvore groups
 * all events into years, months and days, newest first, with counts per day. ListaEventos returns
 * one day's events in time order without their payload. ConsultaEvento returns a single event with
 * its payload. All three read the same table through Eventos and map through GeraDTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain;

namespace DataAccess.Reader
{
    /// <summary>O registro das execuções de uma integração: a árvore dos dias, os eventos de um dia, um evento.</summary>
    public class EventoDeIntegracaoReader<T> where T : EventoDeIntegracaoBO
    {
        /// <summary>
        /// Fetched from the unit of work on every access rather than held in a field.
        /// </summary>
        private static List<T> Eventos
        {
            get { return WorkingUnit.GetDb().Banco.Tabela<T>(); }
        }

        /// <summary>
        /// For each day, NumeroDeEventos counts the runs and NumeroDeExcecoes adds their exception
        /// counts: three runs with 0, 2 and 1 exceptions give 3 events and 3 exceptions. Days are
        /// grouped within their month and months within their year.
        /// </summary>
        public ArvoreDeEventosDTO ListaArvore()
        {
            return new ArvoreDeEventosDTO
            {
                Anos = Eventos.GroupBy(e => e.DataEHora.Year).OrderByDescending(a => a.Key).Select(ano => new ArvoreDeEventosDTO.AnoDTO
                {
                    Ano = ano.Key,
                    Meses = ano.GroupBy(e => e.DataEHora.Month).OrderByDescending(m => m.Key).Select(mes => new ArvoreDeEventosDTO.MesDTO
                    {
                        Mes = mes.Key,
                        Dias = mes.GroupBy(e => e.DataEHora.Date).OrderByDescending(d => d.Key).Select(dia => new ArvoreDeEventosDTO.DiaDTO
                        {
                            Data = dia.Key,
                            NumeroDeEventos = dia.Count(),
                            NumeroDeExcecoes = dia.Sum(e => e.NumeroDeExcecoes)
                        }).ToList()
                    }).ToList()
                }).ToList()
            };
        }

        /// <summary>Os eventos do dia, sem os dados recebidos.</summary>
        public List<EventoDeIntegracaoDTO> ListaEventos(DateTime dia)
        {
            // Only the Date of the argument is compared, so any time passed in selects the whole
            // day.
            return Eventos.Where(e => e.DataEHora.Date == dia.Date).OrderBy(e => e.DataEHora).Select(e => GeraDTO(e, false)).ToList();
        }

        /// <summary>O evento com os dados recebidos, ou null.</summary>
        public EventoDeIntegracaoDTO ConsultaEvento(int id)
        {
            var evento = Eventos.FirstOrDefault(e => e.Id == id);
            // Returns null when the id is unknown; otherwise the payload is included.
            return evento == null ? null : GeraDTO(evento, true);
        }

        /// <summary>
        /// With comDados false, Dados stays null to keep day listings light; Excecoes is always
        /// copied.
        /// </summary>
        private static EventoDeIntegracaoDTO GeraDTO(T e, bool comDados)
        {
            return new EventoDeIntegracaoDTO
            {
                Id = e.Id,
                DataEHora = e.DataEHora,
                Origem = e.Origem,
                NumeroDeItens = e.NumeroDeItens,
                NumeroDeSucessos = e.NumeroDeSucessos,
                NumeroDeExcecoes = e.NumeroDeExcecoes,
                Excecoes = e.Excecoes,
                Dados = comDados ? e.Dados : null
            };
        }
    }
}
