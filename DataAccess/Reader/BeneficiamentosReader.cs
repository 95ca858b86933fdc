/*
 * Lists processing records in a period, ordered by date and then Id, through the shared
 * BeneficiamentoReader mapping.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class BeneficiamentosReader
    {
        /// <summary>Os beneficiamentos com data no período (todos, sem período), por data.</summary>
        public List<BeneficiamentoDTO> ListaBeneficiamentos(BasicPeriodoDTO periodo)
        {
            // Only the period bounds are cut to the day, while b.Data is compared as stored. A
            // null period returns every record.
            return WorkingUnit.GetDb().Banco.Tabela<BeneficiamentoBO>()
                .Where(b => periodo == null || (periodo.DataInicial.Date <= b.Data && b.Data <= periodo.DataFinal.Date))
                .OrderBy(b => b.Data).ThenBy(b => b.Id)
                .Select(BeneficiamentoReader.ParaDTO)
                .ToList();
        }
    }
}
