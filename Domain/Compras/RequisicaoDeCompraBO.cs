/*
 * Holds a purchase requisition's header flags and its requested lines. OrdemDeCompraBO.Requisicoes
 * loads these through the repository, using the line ids found in its items' origins.
 */
using System;
using System.Collections.Generic;

namespace Domain.Compras
{
    /// <summary>Requisição de compra: linhas pedidas que as ordens de compra atendem.</summary>
    public class RequisicaoDeCompraBO : BasicBO
    {
        public DateTime Data { get; set; }
        public int IdEmpresa { get; set; }
        public bool IsAprovada { get; set; }
        public bool IsCancelada { get; set; }
        public List<Item> Itens { get; set; } = new List<Item>();

        public class Item
        {
            public int Id { get; set; }
            public int IdRequisicaoDeCompra { get; set; }
            public int? IdItemDeEstoque { get; set; }
            public string NomeDoItem { get; set; }
            public decimal Quantidade { get; set; }
            public int? IdItemDeImobilizado { get; set; }
        }
    }
}
