using System;
using System.Collections.Generic;

namespace Domain.Vendas
{
    /// <summary>Pedido de venda (de serviços, a faturar em nota fiscal de serviço), com o endereço de entrega e os itens.</summary>
    public class PedidoDeVendaBO : BasicBO
    {
        public int IdEmpresa { get; set; }
        public string Numero { get; set; }
        public int IdCliente { get; set; }
        public DateTime Data { get; set; }
        public string Logradouro { get; set; }
        public string NumeroDoEndereco { get; set; }
        public string Bairro { get; set; }
        public string Cep { get; set; }
        public string Municipio { get; set; }
        public string UF { get; set; }
        public List<ItemBO> Itens { get; set; } = new List<ItemBO>();

        public class ItemBO
        {
            public string Descricao { get; set; }
            public decimal Quantidade { get; set; }
            public decimal ValorUnitario { get; set; }
            public decimal ValorTotal { get; set; }
        }
    }
}
