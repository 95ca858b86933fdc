/*
 * Lists the weighings of one scale over a range of days as DTOs. Net weight is computed as gross
 * minus tare rather than read from the entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class PesagemReader
    {
        /// <summary>As pesagens da balança do dia inicial ao dia final, inclusive, em ordem de hora.</summary>
        public List<PesagemDTO> ListaPesagens(int idBalanca, DateTime dataInicial, DateTime dataFinal)
        {
            // The exclusive end is midnight after dataFinal and the start drops its time, so
            // weighings at any hour of either end day are included.
            var fim = dataFinal.Date.AddDays(1);
            // Rows are ordered by time, with ties broken by id. PesoLiquido is derived here: gross
            // 30000 and tare 12000 give 18000.
            return WorkingUnit.GetDb().Banco.Tabela<PesagemBO>()
                .Where(p => p.IdBalanca == idBalanca && p.DataEHora >= dataInicial.Date && p.DataEHora < fim)
                .OrderBy(p => p.DataEHora).ThenBy(p => p.Id)
                .Select(p => new PesagemDTO
                {
                    Id = p.Id,
                    IdBalanca = p.IdBalanca,
                    DataEHora = p.DataEHora,
                    Placa = p.Placa,
                    PesoBruto = p.PesoBruto,
                    Tara = p.Tara,
                    PesoLiquido = p.PesoBruto - p.Tara
                })
                .ToList();
        }
    }
}
