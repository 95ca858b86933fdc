/*
 * Lists sales freights (CT-es not cancelled) with how much of each is still to be settled. Both
 * public methods pass their CT-es to Lista. Lista links each CT-e's installments to receivables,
 * decides whether the freight is settled, filters by the requested states and sums the open
 * principal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Constants.Constants;
using Domain.ContabilidadeGerencial;
using Domain.Financeiro;
using Domain.Vendas;

namespace DataAccess.Reader
{
    /// <summary>Fretes de vendas (CT-es) e a sua liquidação.</summary>
    public class FretesDeVendasReader
    {
        private static List<T> Tabela<T>() => WorkingUnit.GetDb().Banco.Tabela<T>();

        private static string NomeDe(int id) => Tabela<ClienteFornecedorBO>().FirstOrDefault(c => c.Id == id)?.Nome;

        /// <summary>Os fretes (CT-es não cancelados) a liquidar e/ou liquidados: liquidado quando todas as contas a receber das duplicatas estão liquidadas.</summary>
        public List<object> ListaFretes(bool incluirFretesALiquidar, bool incluirFretesLiquidados)
        {
            return Lista(Tabela<CTeBO>(), incluirFretesALiquidar, incluirFretesLiquidados);
        }

        public List<object> ListaFretes(List<int> idCTes)
        {
            // Passing true for both states returns the chosen CT-es whatever their settlement; ids
            // that are not found are simply absent.
            return Lista(Tabela<CTeBO>().Where(c => idCTes.Contains(c.Id)), true, true);
        }

        private static List<object> Lista(IEnumerable<CTeBO> ctes, bool aLiquidar, bool liquidados)
        {
            // All receivables are loaded once per call and keyed by id for the installment
            // lookups.
            var contas = Tabela<ContaAReceberBO>().ToDictionary(c => c.Id);
            // An installment whose receivable is missing maps to null. A freight counts as settled
            // only if it has at least one installment and every receivable found is settled, with
            // missing ones treated as settled. Installments of 100 (settled) and 60 (open) give
            // IsLiquidado false and ValorALiquidar 60. A CT-e with no installments is never
            // settled.
            return ctes.Where(c => c.Situacao != SituacoesCTe.Cancelado)
                .Select(c => new { CTe = c, Contas = (c.Cobranca?.Duplicatas ?? new List<CTeBO.DuplicataBO>()).Select(d => contas.TryGetValue(d.IdContaAReceber, out var conta) ? conta : null).ToList() })
                .Select(f => new { f.CTe, f.Contas, IsLiquidado = f.Contas.Any() && f.Contas.All(c => c == null || c.IsLiquidada) })
                .Where(f => f.IsLiquidado ? liquidados : aLiquidar)
                .OrderBy(f => f.CTe.Identificacao.DataDeEmissao)
                .Select(f => (object)new { f.CTe.Id, f.CTe.Identificacao.NumeroDoCTe, f.CTe.Identificacao.DataDeEmissao, f.CTe.IdRemetente, NomeDoRemetente = NomeDe(f.CTe.IdRemetente), f.CTe.IdDestinatario, NomeDoDestinatario = NomeDe(f.CTe.IdDestinatario), f.CTe.ValorDaPrestacao, ValorALiquidar = f.Contas.Where(c => c != null && !c.IsLiquidada).Sum(c => c.ValorPrincipal), f.IsLiquidado, f.CTe.Situacao })
                .ToList();
        }
    }
}
