/*
 * Lists every culture as an id and name pair, sorted by name, for integration consumers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;

namespace DataAccess.Reader
{
    public class CulturaIntegracaoReader
    {
        public List<CulturaIntegracaoDTO> ListaCulturas()
        {
            // Tabela returns the whole table in memory, so the sort and projection run there, and
            // a stable OrderBy keeps table order among equal names.
            return WorkingUnit.GetDb().Banco.Tabela<CulturaBO>().OrderBy(c => c.Nome).Select(c => new CulturaIntegracaoDTO { Id = c.Id, Nome = c.Nome }).ToList();
        }
    }
}
