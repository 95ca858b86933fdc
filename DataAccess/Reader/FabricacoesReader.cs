/*
 * Lists manufacturing records in a period, sorted by date and then id, mapping each through
 * FabricacaoReader.ParaDTO.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class FabricacoesReader
    {
        /// <summary>As fabricações com data no período (todas, sem período), por data.</summary>
        public List<FabricacaoDTO> ListaFabricacoes(BasicPeriodoDTO periodo)
        {
            return WorkingUnit.GetDb().Banco.Tabela<FabricacaoBO>()
                .Where(f => periodo == null || (periodo.DataInicial.Date <= f.Data && f.Data <= periodo.DataFinal.Date))
                .OrderBy(f => f.Data).ThenBy(f => f.Id)
                .Select(FabricacaoReader.ParaDTO)
                .ToList();
        }
    }
}
