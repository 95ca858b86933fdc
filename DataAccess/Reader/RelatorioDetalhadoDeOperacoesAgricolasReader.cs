/*
 * Details the service orders of an agricultural year, optionally limited to one harvest. Labor
 * records, machine records and stock movements are each loaded once and indexed by lookup. Each
 * order is then mapped to a line with names from NomesDeCadastros, its inputs with the quantity
 * and value withdrawn, its labor and machine totals and its fuel cost. Last come its total cost
 * and its cost per hectare.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.ControleAgricola;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class RelatorioDetalhadoDeOperacoesAgricolasReader
    {
        /// <summary>
        /// As ordens do ano agrícola e safra (vazia ou "0": todas), cada uma com os insumos retirados
        /// (líquidos das devoluções), a mão de obra, as máquinas e o combustível; o custo é o dos
        /// insumos e do combustível, mais o serviço medido (valor por hectare vezes a área).
        /// </summary>
        public List<OperacaoAgricolaDetalhadaDTO> Lista(int idAnoAgricola, string safra)
        {
            // A blank harvest or "0" means every harvest of the year.
            var todasAsSafras = string.IsNullOrWhiteSpace(safra) || safra == "0";
            var banco = WorkingUnit.GetDb().Banco;
            // Indexing by lookup gives an empty sequence to any order, input or record without
            // matches, so their sums come out 0.
            var maoDeObra = banco.Tabela<ApontamentoDeMaoDeObraBO>().ToLookup(a => a.IdOrdemDeServico);
            var apontamentos = banco.Tabela<OrdemDeServicoBO.ApontamentoBO>().ToLookup(a => a.IdOrdemDeServico);
            var movimentos = banco.Tabela<MovimentoDeEstoqueBO>();
            // Withdrawals are keyed by the input's id and fuel movements by the machine record's
            // id, not by the order's id.
            var retiradas = movimentos.Where(m => m.Origem == OrdemDeServicoBO.OrigemDasRetiradas).ToLookup(m => m.IdOrigem);
            var combustivel = movimentos.Where(m => m.Origem == OrdemDeServicoBO.ApontamentoBO.Origem).ToLookup(m => m.IdOrigem);
            return banco.Tabela<OrdemDeServicoBO>()
                .Where(o => o.IdAnoAgricola == idAnoAgricola && (todasAsSafras || o.Safra == safra))
                .OrderBy(o => o.DataDeEmissao).ThenBy(o => o.Id)
                .Select(o =>
                {
                    // An entering movement against an input is a return and counts as negative:
                    // withdrawals of 10 and a return of 3 give 7.
                    var linha = new OperacaoAgricolaDetalhadaDTO
                    {
                        IdOrdemDeServico = o.Id,
                        DataDeEmissao = o.DataDeEmissao,
                        Situacao = o.Situacao,
                        Safra = o.Safra,
                        Fazenda = NomesDeCadastros.Fazenda(o.IdFazenda),
                        Operacao = NomesDeCadastros.Operacao(o.IdOperacaoAgricola),
                        Lavouras = string.Join(", ", o.Lavouras.Select(l => NomesDeCadastros.Lavoura(l.IdLavoura))),
                        Area = o.AreaTotal,
                        Insumos = o.Insumos.Select(i => new OperacaoAgricolaDetalhadaDTO.InsumoDTO
                        {
                            Item = NomesDeCadastros.Item(i.IdItemDeEstoque),
                            QuantidadePrevista = i.Quantidade,
                            QuantidadeRetirada = retiradas[i.Id].Sum(m => m.IsEntrada ? -m.Quantidade : m.Quantidade),
                            Valor = retiradas[i.Id].Sum(m => m.IsEntrada ? -m.Valor : m.Valor)
                        }).ToList(),
                        HorasDeMaoDeObra = maoDeObra[o.Id].Sum(a => a.Horas),
                        ProducaoDeMaoDeObra = maoDeObra[o.Id].Sum(a => a.Producao),
                        HorasDeMaquina = apontamentos[o.Id].Sum(a => a.Horas),
                        AreaTrabalhada = apontamentos[o.Id].Sum(a => a.AreaTrabalhada),
                        QuantidadeDeCombustivel = apontamentos[o.Id].Sum(a => a.QuantidadeDeCombustivel),
                        ValorDoCombustivel = apontamentos[o.Id].Sum(a => combustivel[a.Id].Sum(m => m.Valor))
                    };
                    // For example, inputs of 5,000, fuel of 800 and a service of 120 per ha over
                    // 50 ha (6,000) give 11,800, or 236 per ha. An order with no area gets 0 per
                    // ha.
                    linha.CustoTotal = linha.Insumos.Sum(i => i.Valor) + linha.ValorDoCombustivel + Math.Round(o.ValorPorHa * o.AreaTotal, 2);
                    linha.CustoPorHa = o.AreaTotal > 0 ? Math.Round(linha.CustoTotal / o.AreaTotal, 2) : 0;
                    return linha;
                }).ToList();
        }
    }
}
