/*
 * Builds a two-level tree of storage costs. Each storage location groups its stock items, and each
 * item lists its cost records by start date. Every node carries the sum of the values below it.
 * Location and item names come from dictionaries loaded once before the grouping, so a cost
 * pointing to a missing location or item gets a null name rather than failing.
 */
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;
using Domain.Graos;

namespace DataAccess.Reader
{
    public class CustosDeArmazenagemTreeReader
    {
        /// <summary>Os custos de armazenagem por local e item, com os totais de cada nó.</summary>
        public CustosDeArmazenagemTree CarregaArvore()
        {
            var banco = WorkingUnit.GetDb().Banco;
            // Id-to-name maps used for the name lookups in the tree; ToDictionary throws if the
            // table holds two rows with the same id.
            var itens = banco.Tabela<ItemDeEstoqueBO>().ToDictionary(i => i.Id, i => i.Nome);
            var locais = banco.Tabela<LocalDeArmazenagemBO>().ToDictionary(l => l.Id, l => l.Nome);
            // A location's Valor sums all of its costs, so it equals the sum of its item totals:
            // items at 100 and 50 give 150. Locations and items are sorted by id, not by name.
            return new CustosDeArmazenagemTree
            {
                Locais = banco.Tabela<CustoDeArmazenagemBO>().GroupBy(c => c.IdLocalDeArmazenagem).OrderBy(g => g.Key).Select(local => new CustosDeArmazenagemTree.LocalDTO
                {
                    IdLocalDeArmazenagem = local.Key,
                    Nome = locais.TryGetValue(local.Key, out var nome) ? nome : null,
                    Valor = local.Sum(c => c.Valor),
                    Itens = local.GroupBy(c => c.IdItemDeEstoque).OrderBy(g => g.Key).Select(item => new CustosDeArmazenagemTree.ItemDTO
                    {
                        IdItemDeEstoque = item.Key,
                        Nome = itens.TryGetValue(item.Key, out var nomeDoItem) ? nomeDoItem : null,
                        Valor = item.Sum(c => c.Valor),
                        Custos = item.OrderBy(c => c.DataInicial).Select(c => new CustosDeArmazenagemTree.CustoDTO
                        {
                            Id = c.Id, DataInicial = c.DataInicial, DataFinal = c.DataFinal, FormaDeCobranca = c.FormaDeCobranca, Valor = c.Valor,
                            QuantidadeDeQuebraTecnica = c.QuantidadeDeQuebraTecnica, ValorDeQuebraTecnica = c.ValorDeQuebraTecnica
                        }).ToList()
                    }).ToList()
                }).ToList()
            };
        }
    }
}
