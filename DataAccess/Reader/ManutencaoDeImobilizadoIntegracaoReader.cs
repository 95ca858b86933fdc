/*
 * Lists the maintenance records whose date falls in the given range, for integration. Each record
 * carries its asset name and its stored total as Valor, sorted by date and then by Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Imobilizado;

namespace DataAccess.Reader
{
    public class ManutencaoDeImobilizadoIntegracaoReader
    {
        /// <summary>As manutenções com data no período (dias inteiros).</summary>
        public List<ManutencaoDeImobilizadoIntegracaoDTO> ListaManutencoes(DateTime inicio, DateTime fim)
        {
            var banco = WorkingUnit.GetDb().Banco;
            var itens = banco.Tabela<ItemDeImobilizadoBO>().ToDictionary(i => i.Id);
            // Only the Date parts are compared, so both ends are inclusive whole days whatever
            // times are passed in.
            return banco.Tabela<ManutencaoDeAtivoFixoBO>().Where(m => m.Data.Date >= inicio.Date && m.Data.Date <= fim.Date).OrderBy(m => m.Data).ThenBy(m => m.Id)
                .Select(m => new ManutencaoDeImobilizadoIntegracaoDTO
                {
                    Id = m.Id, Data = m.Data, IdItemDeImobilizado = m.IdItemDeImobilizado,
                    ItemDeImobilizado = itens.TryGetValue(m.IdItemDeImobilizado, out var i) ? i.Nome : null,
                    Tipo = m.Tipo, Descricao = m.Descricao, Valor = m.ValorTotal
                })
                .ToList();
        }
    }
}
