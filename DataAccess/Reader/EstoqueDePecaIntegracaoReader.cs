/*
 * Computes the current balance of each part at each storage location by replaying stock movements.
 * Entries add and exits subtract both quantity and value. The average cost is value divided by
 * quantity. Only items of the parts class count, and rows are sorted by item name and then
 * location id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Constants.Constants;
using Domain.Estoques;

namespace DataAccess.Reader
{
    /// <summary>Saldo atual de cada peça (itens da classe Peças) em cada local.</summary>
    public class EstoqueDePecaIntegracaoReader
    {
        public List<EstoqueDePecaIntegracaoDTO> ListaEstoquesDePecas()
        {
            var banco = WorkingUnit.GetDb().Banco;
            // Keyed by id so the movement filter is a membership test and the name can be read
            // directly for each group.
            var pecas = banco.Tabela<ItemDeEstoqueBO>().Where(i => i.Classe == ClassesDeEstoque.Pecas).ToDictionary(i => i.Id);
            var locais = banco.Tabela<LocalDeArmazenagemBO>().ToDictionary(l => l.Id);
            // Entries of 10 units at 50 and 5 at 30, plus an exit of 3 at 12, give quantity 12 and
            // value 68, so the cost is 68/12 rounded to 4 places: 5.6667. A quantity of zero gives
            // a cost of 0, which avoids a division by zero. An unknown location gets a null name.
            return banco.Tabela<MovimentoDeEstoqueBO>().Where(m => pecas.ContainsKey(m.IdItemDeEstoque))
                .GroupBy(m => new { m.IdItemDeEstoque, m.IdLocalDeArmazenagem })
                .Select(g => new EstoqueDePecaIntegracaoDTO
                {
                    IdItemDeEstoque = g.Key.IdItemDeEstoque, Nome = pecas[g.Key.IdItemDeEstoque].Nome,
                    IdLocalDeArmazenagem = g.Key.IdLocalDeArmazenagem, LocalDeArmazenagem = locais.TryGetValue(g.Key.IdLocalDeArmazenagem, out var l) ? l.Nome : null,
                    Quantidade = g.Sum(m => m.IsEntrada ? m.Quantidade : -m.Quantidade),
                    Valor = g.Sum(m => m.IsEntrada ? m.Valor : -m.Valor)
                })
                .Select(e => { e.CustoMedio = e.Quantidade == 0 ? 0 : decimal.Round(e.Valor / e.Quantidade, 4); return e; })
                .OrderBy(e => e.Nome).ThenBy(e => e.IdLocalDeArmazenagem)
                .ToList();
        }
    }
}
