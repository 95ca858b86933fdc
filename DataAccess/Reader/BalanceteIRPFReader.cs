/*
 * Builds the IRPF trial balance for the filter's period. Entries are loaded once, from 1 January
 * of DataInicial's year up to DataFinal, optionally limited to one rural property. Each IRPF
 * account, in Codigo order, is then split into entries before DataInicial and entries in the
 * period. Accounts with no entries in that range are left out.
 */
using System;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.IRPF;

namespace DataAccess.Reader
{
    public class BalanceteIRPFReader
    {
        /// <summary>
        /// Por conta do IRPF com movimento no ano: saldo (entradas menos saídas) do início do ano até a
        /// véspera da data inicial, entradas e saídas do período e saldo final.
        /// </summary>
        public BalanceteIRPFDTO ConsultaBalancete(FiltroDoBalanceteIRPFDTO filtro)
        {
            var banco = WorkingUnit.GetDb().Banco;
            var inicioDoAno = new DateTime(filtro.DataInicial.Year, 1, 1);
            var lancamentos = banco.Tabela<LancamentoIRPFBO>()
                .Where(l => l.DataReferencia.Date >= inicioDoAno && l.DataReferencia.Date <= filtro.DataFinal.Date)
                .Where(l => filtro.IdImovelRural == null || l.IdImovelRural == filtro.IdImovelRural)
                .ToList();
            var balancete = new BalanceteIRPFDTO();
            foreach (var conta in banco.Tabela<ContaIRPFBO>().OrderBy(c => c.Codigo))
            {
                var daConta = lancamentos.Where(l => l.IdContaIRPF == conta.Id).ToList();
                if (daConta.Count == 0)
                    continue;
                var anteriores = daConta.Where(l => l.DataReferencia.Date < filtro.DataInicial.Date).ToList();
                // Everything in the account that is not before DataInicial is in the period,
                // because the load already stopped at DataFinal.
                var doPeriodo = daConta.Except(anteriores).ToList();
                var linha = new BalanceteIRPFDTO.ContaDTO
                {
                    IdContaIRPF = conta.Id,
                    Codigo = conta.Codigo,
                    Nome = conta.Nome,
                    IsReceita = conta.IsReceita,
                    SaldoAnterior = anteriores.Sum(l => l.ValorEntrada - l.ValorSaida),
                    Entradas = doPeriodo.Sum(l => l.ValorEntrada),
                    Saidas = doPeriodo.Sum(l => l.ValorSaida)
                };
                // Example: an opening balance of 100, entries of 50 and exits of 30 give a final
                // balance of 120.
                linha.SaldoFinal = linha.SaldoAnterior + linha.Entradas - linha.Saidas;
                balancete.Contas.Add(linha);
            }
            // Totals run over the listed accounts only. Resultado is entries minus exits and
            // leaves out the opening balances.
            balancete.TotalDeEntradas = balancete.Contas.Sum(c => c.Entradas);
            balancete.TotalDeSaidas = balancete.Contas.Sum(c => c.Saidas);
            balancete.Resultado = balancete.TotalDeEntradas - balancete.TotalDeSaidas;
            return balancete;
        }
    }
}
