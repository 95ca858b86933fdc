using System;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Imobilizado;

namespace DataAccess.Reader
{
    public class DepreciacoesReader
    {
        /// <summary>
        /// A depreciação de cada mês do filtro, dos itens da empresa e da lista quando informadas:
        /// linear, a taxa anual / 12 do valor de aquisição por mês desde o mês da aquisição, até o
        /// acumulado chegar ao valor depreciável (aquisição menos a taxa de valor residual). Os valores
        /// saem sem arredondar; DepreciacoesNormalizer os arredonda.
        /// </summary>
        public DepreciacoesDTO ListaDepreciacoes(FiltroDepreciacoesDTO filtro)
        {
            var dto = new DepreciacoesDTO();
            var inicio = new DateTime(filtro.DataInicial.Year, filtro.DataInicial.Month, 1);
            var itens = WorkingUnit.GetDb().Banco.Tabela<ItemDeImobilizadoBO>()
                .Where(i => filtro.IdEmpresa == null || i.IdEmpresa == filtro.IdEmpresa)
                .Where(i => filtro.IdsItens == null || filtro.IdsItens.Count == 0 || filtro.IdsItens.Contains(i.Id));
            foreach (var item in itens)
            {
                var mensal = item.ValorDeAquisicao * item.TaxaDeDepreciacao / 100 / 12;
                var depreciavel = item.ValorDeAquisicao * (100 - item.TaxaDeValorResidual) / 100;
                var acumulado = 0m;
                for (var mes = new DateTime(item.DataDeAquisicao.Year, item.DataDeAquisicao.Month, 1); mensal > 0 && Math.Round(depreciavel - acumulado, 2) > 0 && mes <= filtro.DataFinal; mes = mes.AddMonths(1))
                {
                    var valor = Math.Min(mensal, depreciavel - acumulado);
                    acumulado += valor;
                    if (mes < inicio)
                        continue;
                    dto.Depreciacoes.Add(new DepreciacoesDTO.DepreciacaoDTO
                    {
                        IdItemDeImobilizado = item.Id,
                        NomeDoItem = item.Nome,
                        Mes = mes,
                        ValorDeAquisicao = item.ValorDeAquisicao,
                        ValorDepreciavel = depreciavel,
                        Valor = valor,
                        ValorAcumulado = acumulado,
                        ValorContabil = item.ValorDeAquisicao - acumulado,
                        IdContaDebito = item.IdContaDebitoDepreciacao,
                        IdContaCredito = item.IdContaCreditoDepreciacao
                    });
                }
            }
            return dto;
        }
    }
}
