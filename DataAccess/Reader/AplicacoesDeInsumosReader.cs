/*
 * Lists input applications with their stock value. ListaAplicacoes turns an agricultural year and
 * season into a predicate for Lista. Lista loads the plots and the applications' stock movements
 * once, pairs every application with its sheet and plot, keeps the pairs the predicate accepts,
 * and orders them by sheet date and application Id.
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
    public class AplicacoesDeInsumosReader
    {
        /// <summary>As aplicações do ano agrícola nas lavouras da safra (vazia ou "0": todas), por data.</summary>
        public List<AplicacaoDeInsumoDTO> ListaAplicacoes(int idAnoAgricola, string safra)
        {
            // Null, blank or "0" all mean every season. Any other text must equal the plot's Safra
            // exactly, so an application whose plot is not found (null lavoura) is left out.
            var todasAsSafras = string.IsNullOrWhiteSpace(safra) || safra == "0";
            return Lista((ficha, lavoura) => ficha.IdAnoAgricola == idAnoAgricola && (todasAsSafras || lavoura?.Safra == safra));
        }

        /// <summary>As aplicações das fichas e lavouras aceitas, com o valor das suas saídas de estoque.</summary>
        public List<AplicacaoDeInsumoDTO> Lista(Func<FichaDeAplicacaoDeInsumosBO, LavouraBO, bool> filtro)
        {
            var banco = WorkingUnit.GetDb().Banco;
            var lavouras = banco.Tabela<LavouraBO>().ToDictionary(l => l.Id);
            // Keyed by application Id through IdOrigem. Entries count as negative and exits as
            // positive, so an exit of 100 and an entry of 30 for one application give 70.
            var valores = banco.Tabela<MovimentoDeEstoqueBO>().Where(m => m.Origem == FichaDeAplicacaoDeInsumosBO.OrigemDasAplicacoes)
                .GroupBy(m => m.IdOrigem).ToDictionary(g => g.Key, g => g.Sum(m => m.IsEntrada ? -m.Valor : m.Valor));
            // A missing plot reaches the filter as null and shows as empty Lavoura and Safra text.
            // Valor is 0 when the application has no movement.
            return banco.Tabela<FichaDeAplicacaoDeInsumosBO>()
                .SelectMany(f => f.Aplicacoes.Select(a => new { Ficha = f, Aplicacao = a, Lavoura = lavouras.TryGetValue(a.IdLavoura, out var l) ? l : null }))
                .Where(x => filtro(x.Ficha, x.Lavoura))
                .OrderBy(x => x.Ficha.DataDaAplicacao).ThenBy(x => x.Aplicacao.Id)
                .Select(x => new AplicacaoDeInsumoDTO
                {
                    IdFicha = x.Ficha.Id,
                    IdAplicacao = x.Aplicacao.Id,
                    Data = x.Ficha.DataDaAplicacao,
                    IdFazenda = x.Ficha.IdFazenda,
                    IdLavoura = x.Aplicacao.IdLavoura,
                    IdItemDeEstoque = x.Aplicacao.IdItemDeEstoque,
                    Fazenda = NomesDeCadastros.Fazenda(x.Ficha.IdFazenda),
                    Lavoura = x.Lavoura?.Nome ?? "",
                    Safra = x.Lavoura?.Safra ?? "",
                    Item = NomesDeCadastros.Item(x.Aplicacao.IdItemDeEstoque),
                    Area = x.Aplicacao.Area,
                    Dose = x.Aplicacao.Dose,
                    QuantidadeTotal = x.Aplicacao.QuantidadeTotal,
                    Valor = valores.TryGetValue(x.Aplicacao.Id, out var valor) ? valor : 0
                }).ToList();
        }
    }
}
