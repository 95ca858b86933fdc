/*
 * Lists the outgoing invoices that match the filter as anonymous objects. Each carries the client
 * name and a value summed from its items' net values. Null filter fields do not restrict, and
 * results sort by issue date and then by invoice number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Vendas;

namespace DataAccess.Reader
{
    /// <summary>Notas fiscais de saída do filtro, para manutenção.</summary>
    public class NotasFiscaisDeSaidaReader
    {
        private static List<T> Tabela<T>() => WorkingUnit.GetDb().Banco.Tabela<T>();

        /// <summary>
        /// Scans the client table once per invoice and returns null when the client Id is not
        /// registered.
        /// </summary>
        private static string NomeDe(int id) => Tabela<ClienteFornecedorBO>().FirstOrDefault(c => c.Id == id)?.Nome;

        public List<object> ListaNotas(FiltroDeNotasFiscaisDeSaidaDTO filtro)
        {
            return Tabela<NotaFiscalDeSaidaBO>()
                .Where(n => (filtro.IdEmpresa == null || n.IdEmpresa == filtro.IdEmpresa) && (filtro.IdInscricaoEstadual == null || n.IdInscricaoEstadual == filtro.IdInscricaoEstadual)
                            && (filtro.IdCliente == null || n.IdCliente == filtro.IdCliente) && (filtro.SituacaoNFe == null || n.SituacaoNFe == filtro.SituacaoNFe)
                            && (filtro.DataInicial == null || n.DataDeEmissao >= filtro.DataInicial) && (filtro.DataFinal == null || n.DataDeEmissao < filtro.DataFinal.Value.Date.AddDays(1)))
                .OrderBy(n => n.DataDeEmissao).ThenBy(n => n.NumeroNotaFiscal)
                .Select(n => (object)new { n.Id, n.IdEmpresa, n.IdInscricaoEstadual, n.NumeroNotaFiscal, n.SerieNotaFiscal, n.DataDeEmissao, n.DataDeSaida, n.IdCliente, NomeDoCliente = NomeDe(n.IdCliente), n.TipoDeNotaFiscal, n.IsDevolucao, Valor = n.Itens.Sum(i => i.ValorLiquido), n.SituacaoNFe, n.ChaveDeAcesso })
                .ToList();
        }
    }
}
