/*
 * Finds agricultural years by Id or by a date that falls within them.
 */
using System;
using System.Linq;
using DataAccess.Context;
using Domain.ContabilidadeGerencial;

namespace DataAccess.Repository
{
    public class AnoAgricolaRepository : BasicRepository<AnoAgricolaBO>
    {
        public AnoAgricolaRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public AnoAgricolaBO ConsultaAno(int id)
        {
            return ConsultaPorId(id);
        }

        /// <summary>O ano agrícola que contém a data, ou null.</summary>
        public AnoAgricolaBO ConsultaAnoAgricola(DateTime data)
        {
            // The time of day is dropped from data, so 15:30 on the last day still falls in the
            // year when DataFinal is stored at midnight. Both ends are inclusive, and overlapping
            // years give the first match.
            return Linhas.FirstOrDefault(a => a.DataInicial <= data.Date && data.Date <= a.DataFinal);
        }
    }
}
