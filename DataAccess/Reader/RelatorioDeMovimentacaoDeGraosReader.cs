/*
 * Summarizes grain movement for an agricultural year and harvest, per stock item and storage
 * location. The ids of received loads and of romaneios of that year and harvest are collected into
 * sets, and stock movements are kept when their origin and origin id point into one of them. Each
 * item and location group yields the received amount, the entries and exits by romaneio and the
 * resulting balance, sorted by names.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.entity;
using Domain.Estoques;
using Domain.Graos;
using Domain.view;

namespace DataAccess.Reader
{
    /// <summary>
    /// Movimentação de grãos do ano agrícola e safra por item e local, dos movimentos de estoque das
    /// cargas recebidas e dos romaneios: recebido, entradas e saídas por romaneio e o saldo.
    /// </summary>
    public class RelatorioDeMovimentacaoDeGraosReader
    {
        public IEnumerable<ViewMovimentacaoDeGraos> MontaRelatorio(int idAnoAgricola, string safra)
        {
            var banco = WorkingUnit.GetDb().Banco;
            // Hash sets make each origin-id test constant time across the whole movement table.
            var recebidos = new HashSet<int>(RomaneioDeEntradaReader.Romaneios.Where(r => r.IdAnoAgricola == idAnoAgricola && r.Safra == safra).Select(r => r.Id));
            var romaneios = new HashSet<int>(banco.Tabela<Romaneio>().Where(r => r.IdAnoAgricola == idAnoAgricola && r.Safra == safra).Select(r => r.Id));
            var itens = banco.Tabela<ItemDeEstoqueBO>().ToDictionary(i => i.Id, i => i.Nome);
            var locais = banco.Tabela<LocalDeArmazenagemBO>().ToDictionary(l => l.Id, l => l.Nome);
            var movimentos = banco.Tabela<MovimentoDeEstoqueBO>()
                .Where(m => (m.Origem == RomaneioDeEntradaBO.OrigemDoDocumento && recebidos.Contains(m.IdOrigem)) || (m.Origem == "Romaneio" && romaneios.Contains(m.IdOrigem)));
            return movimentos.GroupBy(m => new { m.IdItemDeEstoque, m.IdLocalDeArmazenagem }).Select(g =>
            {
                // Received quantities are summed whatever their direction, while romaneio
                // movements are split by IsEntrada. A name is null when its id isn't in its table.
                var linha = new ViewMovimentacaoDeGraos
                {
                    IdItemDeEstoque = g.Key.IdItemDeEstoque,
                    NomeDoItemDeEstoque = itens.TryGetValue(g.Key.IdItemDeEstoque, out var item) ? item : null,
                    IdLocalDeArmazenagem = g.Key.IdLocalDeArmazenagem,
                    NomeDoLocalDeArmazenagem = locais.TryGetValue(g.Key.IdLocalDeArmazenagem, out var local) ? local : null,
                    Recebido = g.Where(m => m.Origem == RomaneioDeEntradaBO.OrigemDoDocumento).Sum(m => m.Quantidade),
                    EntradasPorRomaneio = g.Where(m => m.Origem == "Romaneio" && m.IsEntrada).Sum(m => m.Quantidade),
                    SaidasPorRomaneio = g.Where(m => m.Origem == "Romaneio" && !m.IsEntrada).Sum(m => m.Quantidade)
                };
                // For example, 1,000 received, 200 entering and 300 leaving by romaneio give a
                // balance of 900.
                linha.Saldo = linha.Recebido + linha.EntradasPorRomaneio - linha.SaidasPorRomaneio;
                return linha;
            }).OrderBy(l => l.NomeDoItemDeEstoque).ThenBy(l => l.NomeDoLocalDeArmazenagem).ToList();
        }
    }
}
