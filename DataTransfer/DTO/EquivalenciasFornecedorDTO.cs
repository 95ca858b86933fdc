using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>
    /// Equivalências de um fornecedor: o código dele (Valor) numa classe de cadastro (Classe, por
    /// exemplo "ItemDeEstoque") e o Id do cadastro equivalente.
    /// </summary>
    public class EquivalenciasFornecedorDTO
    {
        public int IdFornecedor { get; set; }
        public List<Item> Itens { get; set; } = new List<Item>();

        public class Item
        {
            public int Id { get; set; }
            public int IdFornecedor { get; set; }
            public string Classe { get; set; }
            public string Valor { get; set; }
            public int IdEquivalente { get; set; }
        }
    }
}
