using System;
using System.Collections.Generic;

namespace Domain.Estoques
{
    /// <summary>
    /// Balanço dos insumos de uma ordem de serviço: as retiradas e devoluções feitas e, por item, o
    /// previsto, o retirado (líquido das devoluções) e o que falta retirar.
    /// </summary>
    public class BalancoDeOrdemDeServico
    {
        public int IdOrdemDeServico { get; set; }
        public List<Movimento> Movimentos { get; set; } = new List<Movimento>();
        public List<Item> Itens { get; set; } = new List<Item>();

        public class Movimento
        {
            public int Id { get; set; }
            public DateTime Data { get; set; }
            public int IdItem { get; set; }
            public int IdLocalDeArmazenagem { get; set; }
            public bool IsEntrada { get; set; }
            public decimal Quantidade { get; set; }
            public decimal Valor { get; set; }
        }

        public class Item
        {
            public int IdItemDeEstoque { get; set; }
            public decimal QuantidadePrevista { get; set; }
            public decimal QuantidadeRetirada { get; set; }
            public decimal ValorRetirado { get; set; }
            public decimal SaldoARetirar { get; set; }
        }
    }
}
