/*
 * Lists agricultural service orders as light proxies. One list filters by year, harvest, farm,
 * crop and operation; the other holds open orders that no material requisition cites. Both sort by
 * issue date and then by Id, and map through Proxy, which resolves the farm and operation names
 * and computes the total value.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.Proxy;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class OrdemDeServicoProxyReader
    {
        /// <summary>As ordens do ano agrícola, safra, fazenda, cultura e operação; 0 (ou safra vazia) não filtra.</summary>
        public List<OrdemDeServicoProxy> ListaOrdens(int idAnoAgricola, string safra, int idFazenda, int idCultura, int idOperacao)
        {
            // A blank harvest or the text "0" means all harvests, matching the rule that 0 means
            // all for the Id parameters.
            var todasAsSafras = string.IsNullOrWhiteSpace(safra) || safra == "0";
            return WorkingUnit.GetDb().Banco.Tabela<OrdemDeServicoBO>()
                .Where(o => (idAnoAgricola == 0 || o.IdAnoAgricola == idAnoAgricola) && (todasAsSafras || o.Safra == safra)
                    && (idFazenda == 0 || o.IdFazenda == idFazenda) && (idCultura == 0 || o.IdCultura == idCultura)
                    && (idOperacao == 0 || o.IdOperacaoAgricola == idOperacao))
                .OrderBy(o => o.DataDeEmissao).ThenBy(o => o.Id).Select(Proxy).ToList();
        }

        /// <summary>As ordens abertas que nenhuma requisição de material cita.</summary>
        public List<OrdemDeServicoProxy> ListaOrdensSemRequisicao()
        {
            var banco = WorkingUnit.GetDb().Banco;
            // Every order Id cited by any requisition is gathered into a set built once, so each
            // order check is a hash lookup.
            var requisitadas = new HashSet<int>(banco.Tabela<RequisicaoDeMaterialBO>().SelectMany(r => r.Ordens).Select(o => o.IdOrdemDeServico));
            return banco.Tabela<OrdemDeServicoBO>()
                .Where(o => o.Situacao != "Encerrada" && o.Situacao != "Cancelada" && !requisitadas.Contains(o.Id))
                .OrderBy(o => o.DataDeEmissao).ThenBy(o => o.Id).Select(Proxy).ToList();
        }

        public static OrdemDeServicoProxy Proxy(OrdemDeServicoBO ordem)
        {
            return new OrdemDeServicoProxy
            {
                Id = ordem.Id,
                DataDeEmissao = ordem.DataDeEmissao,
                Situacao = ordem.Situacao,
                Safra = ordem.Safra,
                Fazenda = NomesDeCadastros.Fazenda(ordem.IdFazenda),
                Operacao = NomesDeCadastros.Operacao(ordem.IdOperacaoAgricola),
                Area = ordem.AreaTotal,
                NumeroDeAprovacoes = ordem.NumeroDeAprovacoes,
                IdOrdemDeCompra = ordem.IdOrdemDeCompra,
                SituacaoDePagamento = ordem.SituacaoDePagamento,
                ValorPorHa = ordem.ValorPorHa,
                ValorTotal = System.Math.Round(ordem.ValorPorHa * ordem.AreaTotal, 2)
            };
        }
    }
}
