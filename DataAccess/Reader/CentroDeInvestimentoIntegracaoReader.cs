/*
 * Lists active root business units, ordered by name, as integration DTOs that carry only Id and
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;

namespace DataAccess.Reader
{
    /// <summary>Os centros de investimento são as unidades de negócio raiz (sem unidade mãe).</summary>
    public class CentroDeInvestimentoIntegracaoReader
    {
        public List<CentroDeInvestimentoIntegracaoDTO> ListaCentrosDeInvestimentoAtivos()
        {
            // An inactive root is left out even if it has active children, and units with a parent
            // are never listed.
            return WorkingUnit.GetDb().Banco.Tabela<UnidadeDeNegocioBO>().Where(u => u.Ativa && u.IdUnidadeMae == null).OrderBy(u => u.Nome)
                .Select(u => new CentroDeInvestimentoIntegracaoDTO { Id = u.Id, Nome = u.Nome })
                .ToList();
        }
    }
}
