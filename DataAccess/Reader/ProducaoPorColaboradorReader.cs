/*
 * Summarises labour records per worker over a period. Each worker gets total hours, production,
 * production per hour to four decimals, and their records in date and id order. Workers are sorted
 * by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.ControleAgricola;

namespace DataAccess.Reader
{
    public class ProducaoPorColaboradorReader
    {
        /// <summary>Por colaborador, as horas, a produção e a produção por hora dos apontamentos de mão de obra do período.</summary>
        public List<ProducaoPorColaboradorDTO> ListaProducao(FiltroDaProducaoPorColaboradorDTO filtro)
        {
            // A null filter is replaced with a new default instance.
            filtro = filtro ?? new FiltroDaProducaoPorColaboradorDTO();
            // Both date bounds are the filter dates at midnight and are inclusive. ProducaoPorHora
            // is 0 when the hours sum to zero; otherwise, for example, 120 units in 8 hours gives
            // 15.
            return WorkingUnit.GetDb().Banco.Tabela<ApontamentoDeMaoDeObraBO>()
                .Where(a => a.Data >= filtro.DataInicial.Date && a.Data <= filtro.DataFinal.Date && (filtro.IdColaborador == null || a.IdColaborador == filtro.IdColaborador))
                .GroupBy(a => a.IdColaborador)
                .Select(g => new ProducaoPorColaboradorDTO
                {
                    IdColaborador = g.Key,
                    Colaborador = NomesDeCadastros.Colaborador(g.Key),
                    Horas = g.Sum(a => a.Horas),
                    Producao = g.Sum(a => a.Producao),
                    ProducaoPorHora = g.Sum(a => a.Horas) > 0 ? Math.Round(g.Sum(a => a.Producao) / g.Sum(a => a.Horas), 4) : 0,
                    Apontamentos = g.OrderBy(a => a.Data).ThenBy(a => a.Id).Select(ApontamentoDeMaoDeObraReader.ParaDTO).ToList()
                })
                .OrderBy(p => p.Colaborador).ToList();
        }
    }
}
