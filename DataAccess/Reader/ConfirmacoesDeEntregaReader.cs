/*
 * Lists grain delivery confirmations that have no outgoing invoice yet, joined in memory to their
 * sale contract and filtered by company, client, contract and date. Each row is an anonymous
 * object with the confirmation, contract and price data. The client name is looked up per row
 * through NomeDe.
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
    /// <summary>Confirmações de entrega de grãos disponíveis para faturamento.</summary>
    public class ConfirmacoesDeEntregaReader
    {
        private static List<T> Tabela<T>() => WorkingUnit.GetDb().Banco.Tabela<T>();

        private static string NomeDe(int id) => Tabela<ClienteFornecedorBO>().FirstOrDefault(c => c.Id == id)?.Nome;

        /// <summary>As confirmações de entrega ainda sem nota fiscal, do filtro.</summary>
        public List<object> ListaConfirmacoes(FiltroDeConfirmacoesDeEntregaDTO filtro)
        {
            // Contracts are loaded into a dictionary once. Confirmations whose contract is absent
            // are dropped before the indexer reads it, so that lookup cannot miss.
            var contratos = Tabela<ContratoDeVendaDeGraosBO>().ToDictionary(c => c.Id);
            // Null filter fields are ignored. DataFinal covers its whole day because dates are
            // compared against midnight of the next day.
            return Tabela<ConfirmacaoDeEntregaBO>()
                .Where(e => e.IdNotaFiscalDeSaida == null && contratos.ContainsKey(e.IdContratoDeVenda))
                .Select(e => new { Confirmacao = e, Contrato = contratos[e.IdContratoDeVenda] })
                .Where(e => (filtro.IdEmpresa == null || e.Contrato.IdEmpresa == filtro.IdEmpresa) && (filtro.IdCliente == null || e.Contrato.IdCliente == filtro.IdCliente)
                            && (filtro.IdContratoDeVenda == null || e.Contrato.Id == filtro.IdContratoDeVenda)
                            && (filtro.DataInicial == null || e.Confirmacao.Data >= filtro.DataInicial) && (filtro.DataFinal == null || e.Confirmacao.Data < filtro.DataFinal.Value.Date.AddDays(1)))
                .OrderBy(e => e.Confirmacao.Data)
                .Select(e => (object)new { e.Confirmacao.Id, e.Confirmacao.Data, e.Confirmacao.Quantidade, e.Confirmacao.IdPesagem, IdContratoDeVenda = e.Contrato.Id, NumeroDoContrato = e.Contrato.Numero, e.Contrato.IdEmpresa, e.Contrato.IdCliente, NomeDoCliente = NomeDe(e.Contrato.IdCliente), e.Contrato.IdItemDeEstoque, e.Contrato.PrecoUnitario })
                .ToList();
        }
    }
}
