/*
 * Builds the grain reception panel from RomaneioDeEntradaReader.Romaneios. Loads are filtered by
 * an inclusive day range and by optional item and location lists. The result has overall totals
 * plus one line per item and location pair, with names and a moisture average weighted by net
 * weight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class PainelDaRecepcaoDeGraosReader
    {
        /// <summary>
        /// As cargas recebidas entre as datas, dos itens e locais pedidos (lista nula ou vazia: todos),
        /// totalizadas e por item e local.
        /// </summary>
        public PainelDaRecepcaoDeGraosDTO ConsultaPainel(DateTime dataInicial, DateTime dataFinal, IEnumerable<int> idsItensDeEstoque, IEnumerable<int> idsLocaisDeArmazenagem)
        {
            // A null list becomes empty, and an empty list means no restriction in the filter
            // below; the same holds for locations.
            var itens = idsItensDeEstoque?.ToList() ?? new List<int>();
            var locais = idsLocaisDeArmazenagem?.ToList() ?? new List<int>();
            var banco = WorkingUnit.GetDb().Banco;
            // Item and location names are loaded once into dictionaries. An id missing from them
            // gives a null name instead of an exception.
            var nomesDosItens = banco.Tabela<ItemDeEstoqueBO>().ToDictionary(i => i.Id, i => i.Nome);
            var nomesDosLocais = banco.Tabela<LocalDeArmazenagemBO>().ToDictionary(l => l.Id, l => l.Nome);
            // Both bounds drop the time of day, and the upper bound is midnight after dataFinal,
            // exclusive, so loads at any hour of the final day are included.
            var cargas = RomaneioDeEntradaReader.Romaneios.Where(r => r.Data >= dataInicial.Date && r.Data < dataFinal.Date.AddDays(1)
                && (itens.Count == 0 || itens.Contains(r.IdItemDeEstoque)) && (locais.Count == 0 || locais.Contains(r.IdLocalDeArmazenagem))).ToList();
            // Descontos adds the moisture and impurity discounts. UmidadeMedia weights each load's
            // moisture by its net weight, so loads of 1000 at 14 and 3000 at 12 give (14000 +
            // 36000) / 4000 = 12.5. A group whose net weight sums to zero gets 0. Lines are sorted
            // by item name and then location name.
            return new PainelDaRecepcaoDeGraosDTO
            {
                NumeroDeCargas = cargas.Count,
                PesoLiquido = cargas.Sum(r => r.PesoLiquido),
                Descontos = cargas.Sum(r => r.DescontoDeUmidade + r.DescontoDeImpureza),
                PesoLiquidoFinal = cargas.Sum(r => r.PesoLiquidoFinal),
                Linhas = cargas.GroupBy(r => new { r.IdItemDeEstoque, r.IdLocalDeArmazenagem }).Select(g => new PainelDaRecepcaoDeGraosDTO.LinhaDTO
                {
                    IdItemDeEstoque = g.Key.IdItemDeEstoque,
                    NomeDoItemDeEstoque = nomesDosItens.TryGetValue(g.Key.IdItemDeEstoque, out var item) ? item : null,
                    IdLocalDeArmazenagem = g.Key.IdLocalDeArmazenagem,
                    NomeDoLocalDeArmazenagem = nomesDosLocais.TryGetValue(g.Key.IdLocalDeArmazenagem, out var local) ? local : null,
                    NumeroDeCargas = g.Count(),
                    PesoLiquido = g.Sum(r => r.PesoLiquido),
                    Descontos = g.Sum(r => r.DescontoDeUmidade + r.DescontoDeImpureza),
                    PesoLiquidoFinal = g.Sum(r => r.PesoLiquidoFinal),
                    UmidadeMedia = g.Sum(r => r.PesoLiquido) == 0 ? 0 : Math.Round(g.Sum(r => r.Umidade * r.PesoLiquido) / g.Sum(r => r.PesoLiquido), 2)
                }).OrderBy(l => l.NomeDoItemDeEstoque).ThenBy(l => l.NomeDoLocalDeArmazenagem).ToList()
            };
        }
    }
}
