/*
 * Atualiza rebuilds the whole sheet from its DTO. The scalar fields are overwritten and the
 * packaging list is replaced by new Embalagem objects, so no entry of the previous list is kept or
 * merged.
 */
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;

namespace Domain.Packing
{
    /// <summary>
    /// Ficha técnica: o produto embalado, a matéria prima consumida (o peso de cada caixa) e as
    /// embalagens gastas por caixa.
    /// </summary>
    public class FichaTecnicaPackingBO : BasicBO
    {
        public string Descricao { get; set; }
        public int IdProduto { get; set; }
        public int IdMateriaPrima { get; set; }
        public decimal PesoDaCaixa { get; set; }
        public List<Embalagem> Embalagens { get; set; } = new List<Embalagem>();

        public void Atualiza(FichaTecnicaPackingDTO dto)
        {
            // Surrounding spaces are cut; a null description stays null.
            Descricao = dto.Descricao?.Trim();
            IdProduto = dto.IdProduto;
            IdMateriaPrima = dto.IdMateriaPrima;
            PesoDaCaixa = dto.PesoDaCaixa;
            // A null DTO list gives an empty list. Each entry keeps the Id it came with, so ids
            // are carried over, not assigned here.
            Embalagens = (dto.Embalagens ?? new List<FichaTecnicaPackingDTO.EmbalagemDTO>())
                .Select(e => new Embalagem { Id = e.Id, IdItemDeEstoque = e.IdItemDeEstoque, QuantidadePorCaixa = e.QuantidadePorCaixa })
                .ToList();
        }

        public class Embalagem
        {
            public int Id { get; set; }
            public int IdItemDeEstoque { get; set; }
            public decimal QuantidadePorCaixa { get; set; }
        }
    }
}
