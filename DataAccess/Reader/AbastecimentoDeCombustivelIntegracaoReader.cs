/*
 * Builds the fuelling list for integration. It loads the stock items, fixed assets and fuelling
 * stock movements of the open database into memory once per call. It then joins each fuelling in
 * the period to its asset and fuel names and to the summed value of its movements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;
using Domain.Frota;
using Domain.Imobilizado;

namespace DataAccess.Reader
{
    public class AbastecimentoDeCombustivelIntegracaoReader
    {
        /// <summary>Os abastecimentos com data no período (dias inteiros), valorizados pela baixa do estoque.</summary>
        public List<AbastecimentoDeCombustivelIntegracaoDTO> ListaAbastecimentos(DateTime inicio, DateTime fim)
        {
            var banco = WorkingUnit.GetDb().Banco;
            var itens = banco.Tabela<ItemDeEstoqueBO>().ToDictionary(i => i.Id);
            var bens = banco.Tabela<ItemDeImobilizadoBO>().ToDictionary(i => i.Id);
            // Sums Valor of every movement with the fuelling origin per IdOrigem, without looking
            // at IsEntrada. A fuelling with no movement gets 0 below.
            var valores = banco.Tabela<MovimentoDeEstoqueBO>().Where(m => m.Origem == AbastecimentoDeCombustivelBO.OrigemDoMovimento)
                .GroupBy(m => m.IdOrigem).ToDictionary(g => g.Key, g => g.Sum(m => m.Valor));
            // Compares dates only, with both ends inclusive: inicio at day D 15:00 and fim at day
            // D 08:00 still take every fuelling of day D. An asset or item that is not found gives
            // a null name.
            return banco.Tabela<AbastecimentoDeCombustivelBO>().Where(a => a.DataReferencia.Date >= inicio.Date && a.DataReferencia.Date <= fim.Date)
                .OrderBy(a => a.DataReferencia).ThenBy(a => a.Id)
                .Select(a => new AbastecimentoDeCombustivelIntegracaoDTO
                {
                    Id = a.Id, Data = a.DataReferencia, IdItemDeImobilizado = a.IdItemDeImobilizado,
                    ItemDeImobilizado = bens.TryGetValue(a.IdItemDeImobilizado, out var b) ? b.Nome : null,
                    IdItemDeEstoque = a.IdItemDeEstoque, Combustivel = itens.TryGetValue(a.IdItemDeEstoque, out var i) ? i.Nome : null,
                    Quantidade = a.Quantidade, ValorTotal = valores.TryGetValue(a.Id, out var v) ? v : 0
                })
                .ToList();
        }
    }
}
