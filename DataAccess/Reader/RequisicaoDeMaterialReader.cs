/*
 * Lists material requisitions filtered by issue date and requester, ordered by date then id.
 * ParaDTO maps each one to a DTO carrying its items, its linked service order ids and its
 * fixed-asset maintenance entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class RequisicaoDeMaterialReader
    {
        /// <summary>As requisições do período de emissão e do requisitante (parte do nome), por data.</summary>
        public List<RequisicaoDeMaterialDTO> ListaRequisicoes(FiltroDeRequisicoesDeMateriaisDTO filtro)
        {
            // A null filter behaves as an empty one and returns every requisition.
            filtro = filtro ?? new FiltroDeRequisicoesDeMateriaisDTO();
            var requisitante = filtro.Requisitante?.Trim();
            // Dates are compared by day only, with both bounds inclusive, so any time on the final
            // day still counts. The requester matches when the trimmed text appears anywhere in
            // the name, ignoring case under the current culture. A requisition with no requester
            // matches only when no text is given.
            return WorkingUnit.GetDb().Banco.Tabela<RequisicaoDeMaterialBO>()
                .Where(r => filtro.DataInicial == null || r.DataDeEmissao.Date >= filtro.DataInicial.Value.Date)
                .Where(r => filtro.DataFinal == null || r.DataDeEmissao.Date <= filtro.DataFinal.Value.Date)
                .Where(r => string.IsNullOrEmpty(requisitante) || (r.Requisitante ?? "").IndexOf(requisitante, StringComparison.CurrentCultureIgnoreCase) >= 0)
                .OrderBy(r => r.DataDeEmissao).ThenBy(r => r.Id)
                .Select(ParaDTO)
                .ToList();
        }

        /// <summary>
        /// Copies the scalar fields and projects each child collection into a new DTO list.
        /// </summary>
        private static RequisicaoDeMaterialDTO ParaDTO(RequisicaoDeMaterialBO requisicao)
        {
            return new RequisicaoDeMaterialDTO
            {
                Id = requisicao.Id,
                DataDeEmissao = requisicao.DataDeEmissao,
                Requisitante = requisicao.Requisitante,
                IdContaContabil = requisicao.IdContaContabil,
                IdCentroDeCusto = requisicao.IdCentroDeCusto,
                Itens = requisicao.Itens.Select(i => new RequisicaoDeMaterialDTO.ItemDTO { Id = i.Id, IdItemDeEstoque = i.IdItemDeEstoque, Quantidade = i.Quantidade }).ToList(),
                IdsOrdensDeServico = requisicao.Ordens.Select(o => o.IdOrdemDeServico).ToList(),
                ManutencoesDeAtivoFixo = requisicao.ManutencoesDeAtivoFixo.Select(m => new RequisicaoDeMaterialDTO.ManutencaoDTO { Id = m.Id, IdItemDeImobilizado = m.IdItemDeImobilizado, LeituraHorimetro = m.LeituraHorimetro }).ToList()
            };
        }
    }
}
