using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>
    /// Ficha técnica: o produto embalado, a matéria prima e o peso de uma caixa, e as embalagens
    /// gastas por caixa.
    /// </summary>
    public class FichaTecnicaPackingDTO
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public int IdProduto { get; set; }
        public int IdMateriaPrima { get; set; }
        public decimal PesoDaCaixa { get; set; }
        public List<EmbalagemDTO> Embalagens { get; set; } = new List<EmbalagemDTO>();

        public class EmbalagemDTO
        {
            public int Id { get; set; }
            public int IdItemDeEstoque { get; set; }
            public decimal QuantidadePorCaixa { get; set; }
        }
    }
}
