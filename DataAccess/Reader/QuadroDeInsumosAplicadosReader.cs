/*
 * Builds the applied-inputs table. Applications from AplicacoesDeInsumosReader are filtered by
 * agricultural year, safra and farm, then summed per field and item with a dose per hectare over
 * the field's area. These rows are summed again per item to give the totals.
 */
using System;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.ControleAgricola;

namespace DataAccess.Reader
{
    public class QuadroDeInsumosAplicadosReader
    {
        /// <summary>
        /// Por lavoura e item, a quantidade aplicada, a dose por hectare da lavoura e o valor; e os
        /// totais por item, com a dose sobre a área das lavouras em que o item foi aplicado.
        /// </summary>
        public QuadroDeInsumosAplicadosDTO Consulta(FiltroDoQuadroDeInsumosAplicadosDTO filtro)
        {
            filtro = filtro ?? new FiltroDoQuadroDeInsumosAplicadosDTO();
            // A blank or "0" safra means every safra, and a null or 0 farm id means every farm.
            var todasAsSafras = string.IsNullOrWhiteSpace(filtro.Safra) || filtro.Safra == "0";
            var aplicacoes = new AplicacoesDeInsumosReader().Lista((ficha, lavoura) => ficha.IdAnoAgricola == filtro.IdAnoAgricola
                && (todasAsSafras || lavoura?.Safra == filtro.Safra) && (filtro.IdFazenda == null || filtro.IdFazenda == 0 || ficha.IdFazenda == filtro.IdFazenda));
            // Area is keyed by field id. A field missing from this table gets area 0, and so a
            // dose of 0.
            var areas = WorkingUnit.GetDb().Banco.Tabela<LavouraBO>().ToDictionary(l => l.Id, l => l.Area);
            // Field and item names for a row come from the group's first application. Rows are
            // sorted by field and then item.
            var linhas = aplicacoes.GroupBy(a => new { a.IdLavoura, a.IdItemDeEstoque }).Select(g => Linha(g.First().Lavoura, areas.TryGetValue(g.Key.IdLavoura, out var area) ? area : 0, g.First().Item, g.Sum(a => a.QuantidadeTotal), g.Sum(a => a.Valor)))
                .OrderBy(l => l.Lavoura).ThenBy(l => l.Item).ToList();
            // Item totals add up the areas of that item's rows, so the dose is over the fields
            // where it was applied. For example, 40 units over fields of 10 and 30 hectares give
            // 1. Total rows have an empty field name.
            return new QuadroDeInsumosAplicadosDTO
            {
                Linhas = linhas,
                TotaisPorItem = linhas.GroupBy(l => l.Item).OrderBy(g => g.Key).Select(g => Linha("", g.Sum(l => l.Area), g.Key, g.Sum(l => l.Quantidade), g.Sum(l => l.Valor))).ToList()
            };
        }

        /// <summary>
        /// The dose is rounded to four decimals and is 0 when the area is not positive.
        /// </summary>
        private static QuadroDeInsumosAplicadosDTO.Linha Linha(string lavoura, decimal area, string item, decimal quantidade, decimal valor)
        {
            return new QuadroDeInsumosAplicadosDTO.Linha { Lavoura = lavoura, Area = area, Item = item, Quantidade = quantidade, DosePorHa = area > 0 ? Math.Round(quantidade / area, 4) : 0, Valor = valor };
        }
    }
}
