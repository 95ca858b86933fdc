/*
 * Lists outsourced service orders, meaning those with a purchase order, optionally restricted to
 * one payment situation. Results are ordered by issue date and then id, and each is mapped through
 * OrdemDeServicoProxyReader.Proxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.Proxy;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class OrdensDeServicosTerceirizadasReader
    {
        /// <summary>As ordens com ordem de compra na situação de pagamento pedida; vazia, "0" ou "Todas": todas.</summary>
        public List<OrdemDeServicoProxy> Lista(string situacaoDePagamento)
        {
            // A blank value, "0" or "Todas" in any letter case turns the payment filter off. Any
            // other value is matched against SituacaoDePagamento ignoring case.
            var todas = string.IsNullOrWhiteSpace(situacaoDePagamento) || situacaoDePagamento == "0" || situacaoDePagamento.Equals("Todas", StringComparison.OrdinalIgnoreCase);
            return WorkingUnit.GetDb().Banco.Tabela<OrdemDeServicoBO>()
                .Where(o => o.IdOrdemDeCompra != null && (todas || string.Equals(o.SituacaoDePagamento, situacaoDePagamento, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(o => o.DataDeEmissao).ThenBy(o => o.Id).Select(OrdemDeServicoProxyReader.Proxy).ToList();
        }
    }
}
