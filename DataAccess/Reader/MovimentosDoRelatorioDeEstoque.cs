/*
 * Gathers the data the stock reports share. The constructor loads, once, every stock movement up
 * to the end of the period for the chosen locations and items. Saldo then treats movements dated
 * before the start as the opening balance and the rest as the period's flows. Within a date,
 * entries come before exits, so a caller walking Movimentos applies a day's entries first. Helpers
 * resolve item, location and lot names by Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace DataAccess.Reader
{
    /// <summary>
    /// O que os relatórios de estoque têm em comum: os movimentos gravados dos locais e itens do
    /// filtro até o fim do período, os saldos do período e os nomes de itens, locais e lotes.
    /// </summary>
    internal class MovimentosDoRelatorioDeEstoque
    {
        /// <summary>
        /// Stored without time of day, so the load filter and IsAnterior compare whole days.
        /// </summary>
        private readonly DateTime dataInicial;
        private readonly DateTime dataFinal;

        public List<MovimentoDeEstoqueBO> Movimentos { get; }

        /// <summary>Período de dias inteiros, de dataInicial a dataFinal; listas vazias ou nulas não filtram.</summary>
        public MovimentosDoRelatorioDeEstoque(DateTime dataInicial, DateTime dataFinal, List<int> idsLocais, List<int> idsItens)
        {
            // A reversed period is rejected; a start and end on the same day is allowed.
            if (dataFinal.Date < dataInicial.Date)
                throw new InvalidOperationException("A data final do relatório é anterior à inicial!");
            this.dataInicial = dataInicial.Date;
            this.dataFinal = dataFinal.Date;
            // There is no lower date bound, because movements before the period are needed for the
            // opening balance.
            Movimentos = Banco.Tabela<MovimentoDeEstoqueBO>()
                .Where(m => m.Data.Date <= this.dataFinal)
                .Where(m => idsLocais == null || idsLocais.Count == 0 || idsLocais.Contains(m.IdLocalDeArmazenagem))
                .Where(m => idsItens == null || idsItens.Count == 0 || idsItens.Contains(m.IdItemDeEstoque))
                .OrderBy(m => m.Data).ThenBy(m => m.IsEntrada ? 0 : 1).ThenBy(m => m.Id)
                .ToList();
        }

        private static Stubs.BancoDeDadosEmMemoria Banco
        {
            get { return WorkingUnit.GetDb().Banco; }
        }

        /// <summary>
        /// True for movements dated before the period's first day; Saldo folds these into the
        /// opening balance.
        /// </summary>
        public bool IsAnterior(MovimentoDeEstoqueBO movimento)
        {
            return movimento.Data.Date < dataInicial;
        }

        /// <summary>Saldo inicial, entradas, saídas e saldo final dos movimentos; nulo quando tudo é zero.</summary>
        public SaldoDeEstoqueDoPeriodoDTO Saldo(IEnumerable<MovimentoDeEstoqueBO> movimentos)
        {
            // Both lists are built once, so each sum does not re-enumerate the input.
            var anteriores = movimentos.Where(IsAnterior).ToList();
            var doPeriodo = movimentos.Where(m => !IsAnterior(m)).ToList();
            var saldo = new SaldoDeEstoqueDoPeriodoDTO
            {
                QuantidadeInicial = anteriores.Sum(m => m.IsEntrada ? m.Quantidade : -m.Quantidade),
                ValorInicial = anteriores.Sum(m => m.IsEntrada ? m.Valor : -m.Valor),
                QuantidadeDeEntradas = doPeriodo.Where(m => m.IsEntrada).Sum(m => m.Quantidade),
                ValorDeEntradas = doPeriodo.Where(m => m.IsEntrada).Sum(m => m.Valor),
                QuantidadeDeSaidas = doPeriodo.Where(m => !m.IsEntrada).Sum(m => m.Quantidade),
                ValorDeSaidas = doPeriodo.Where(m => !m.IsEntrada).Sum(m => m.Valor)
            };
            // Continuing the example, with period entries of 5 worth 25 and exits of 3 worth 15,
            // the final quantity is 6+5−3=8, the final value is 30+25−15=40, and the average cost
            // is 5.
            saldo.QuantidadeFinal = saldo.QuantidadeInicial + saldo.QuantidadeDeEntradas - saldo.QuantidadeDeSaidas;
            saldo.ValorFinal = saldo.ValorInicial + saldo.ValorDeEntradas - saldo.ValorDeSaidas;
            saldo.CustoMedio = CustoMedio(saldo.QuantidadeFinal, saldo.ValorFinal);
            // The result is null only when there is no opening quantity, no opening value and no
            // movement in the period. Period movements that cancel each other out still return a
            // saldo.
            var isVazio = saldo.QuantidadeInicial == 0 && saldo.ValorInicial == 0 && doPeriodo.Count == 0;
            return isVazio ? null : saldo;
        }

        /// <summary>
        /// Rounded to 6 decimals and zero when the quantity is zero or negative, which avoids
        /// dividing by zero. For example, 40/8 gives 5 and 10/3 gives 3.333333.
        /// </summary>
        public static decimal CustoMedio(decimal quantidade, decimal valor)
        {
            return quantidade > 0 ? Math.Round(valor / quantidade, 6) : 0;
        }

        /// <summary>
        /// Each name helper scans its table on every call and returns null when the Id is not
        /// found.
        /// </summary>
        public string NomeDoItem(int id)
        {
            return Banco.Tabela<ItemDeEstoqueBO>().FirstOrDefault(i => i.Id == id)?.Nome;
        }

        public string NomeDoLocal(int id)
        {
            return Banco.Tabela<LocalDeArmazenagemBO>().FirstOrDefault(l => l.Id == id)?.Nome;
        }

        public string NumeroDoLote(int? id)
        {
            // A null lot Id returns null without a lookup.
            return id == null ? null : Banco.Tabela<LoteDeEstoqueBO>().FirstOrDefault(l => l.Id == id)?.Numero;
        }
    }
}
