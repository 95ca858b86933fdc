/*
 * Lists the maintenance records of a period through ManutencaoDeAtivoFixoReader.ParaDTO and adds
 * up their grand total.
 */
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Imobilizado;

namespace DataAccess.Reader
{
    public class ManutencoesDeAtivoFixoReader
    {
        /// <summary>As manutenções do período (datas inclusive), por data.</summary>
        public ManutencoesDeAtivoFixoDTO ListaManutencoes(BasicPeriodoDTO periodo)
        {
            var manutencoes = WorkingUnit.GetDb().Banco.Tabela<ManutencaoDeAtivoFixoBO>()
                .Where(m => m.Data.Date >= periodo.DataInicial.Date && m.Data.Date <= periodo.DataFinal.Date)
                .OrderBy(m => m.Data).ThenBy(m => m.Id)
                .Select(ManutencaoDeAtivoFixoReader.ParaDTO)
                .ToList();
            // The total is summed from the mapped DTOs' ValorTotal; an empty period gives an empty
            // list and a total of 0.
            return new ManutencoesDeAtivoFixoDTO { Manutencoes = manutencoes, ValorTotal = manutencoes.Sum(m => m.ValorTotal) };
        }
    }
}
