/*
 * Queries purchase requisitions by the Ids or fixed-asset item of their lines, and saves
 * requisitions while numbering their new lines.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Compras;

namespace DataAccess.Repository
{
    public class RequisicaoDeCompraRepository : BasicRepository<RequisicaoDeCompraBO>
    {
        public RequisicaoDeCompraRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>Cada requisição que tem alguma das linhas, uma vez.</summary>
        public List<RequisicaoDeCompraBO> ListaRequisicoesContendo(List<int> idsItensDeRequisicao)
        {
            return Linhas.Where(r => r.Itens.Any(i => idsItensDeRequisicao.Contains(i.Id))).ToList();
        }

        public List<RequisicaoDeCompraBO> ListaRequisicoesRelacionadasAoItemdeImobilizado(int idItemDeImobilizado)
        {
            return Linhas.Where(r => r.Itens.Any(i => i.IdItemDeImobilizado == idItemDeImobilizado)).ToList();
        }

        /// <summary>Inclui ou substitui cada requisição; as linhas novas recebem Ids únicos.</summary>
        public void SalvaRequisicoes(IEnumerable<RequisicaoDeCompraBO> requisicoes)
        {
            foreach (var requisicao in requisicoes.ToList())
            {
                var proximo = Tabela.SelectMany(r => r.Itens).Concat(requisicao.Itens).Select(i => i.Id).DefaultIfEmpty(0).Max();
                Inclui(requisicao);
                foreach (var item in requisicao.Itens)
                {
                    if (item.Id == 0)
                        item.Id = ++proximo;
                    // Set after Inclui, so every line points at the Id the requisition holds at
                    // that point.
                    item.IdRequisicaoDeCompra = requisicao.Id;
                }
            }
        }
    }
}
