/*
 * Reads packing technical sheets: product, raw material, box weight and the packaging used per
 * box. They can be fetched all together, by product, by production order, by id or by description.
 * Every path reads through Fichas and maps through ParaDTO, so they return the same shape.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Packing;

namespace DataAccess.Reader
{
    public class FichaTecnicaPackingReader
    {
        /// <summary>
        /// Read again from the unit of work on each access.
        /// </summary>
        private static IEnumerable<FichaTecnicaPackingBO> Fichas
        {
            get { return WorkingUnit.GetDb().Banco.Tabela<FichaTecnicaPackingBO>(); }
        }

        public List<FichaTecnicaPackingDTO> ListaFichasTecnicas()
        {
            return Fichas.OrderBy(f => f.Descricao).Select(ParaDTO).ToList();
        }

        /// <summary>
        /// Same as the full list, limited to the product and sorted by description.
        /// </summary>
        public List<FichaTecnicaPackingDTO> ListaFichasTecnicasPeloProduto(int idProduto)
        {
            return Fichas.Where(f => f.IdProduto == idProduto).OrderBy(f => f.Descricao).Select(ParaDTO).ToList();
        }

        /// <summary>A ficha técnica usada pela ordem de produção (lista vazia sem a ordem).</summary>
        public List<FichaTecnicaPackingDTO> ListaFichasTecnicasDaOrdem(int idOrdem)
        {
            // Collects the sheet id of the matching order; no matching order gives an empty id
            // list and therefore an empty result.
            var idsFichas = WorkingUnit.GetDb().Banco.Tabela<OrdemDeProducaoPackingBO>().Where(o => o.Id == idOrdem).Select(o => o.IdFichaTecnica).ToList();
            // Not sorted, since one order names a single sheet.
            return Fichas.Where(f => idsFichas.Contains(f.Id)).Select(ParaDTO).ToList();
        }

        public FichaTecnicaPackingDTO ConsultaFichaTecnica(int idFicha)
        {
            // Returns null when no sheet has the id.
            return Fichas.Where(f => f.Id == idFicha).Select(ParaDTO).FirstOrDefault();
        }

        /// <summary>A ficha de descrição igual, sem diferenciar maiúsculas; null quando não há.</summary>
        public FichaTecnicaPackingDTO ConsultaFichaTecnicaPelaDescricao(string descricao)
        {
            // Only the argument is trimmed, not the stored description. A null argument matches
            // only sheets whose description is also null, because string.Equals treats two nulls
            // as equal.
            return Fichas.Where(f => string.Equals(f.Descricao, descricao?.Trim(), System.StringComparison.OrdinalIgnoreCase)).Select(ParaDTO).FirstOrDefault();
        }

        /// <summary>
        /// Each packaging entry is copied with its id, stock item and quantity per box.
        /// </summary>
        private static FichaTecnicaPackingDTO ParaDTO(FichaTecnicaPackingBO ficha)
        {
            return new FichaTecnicaPackingDTO
            {
                Id = ficha.Id,
                Descricao = ficha.Descricao,
                IdProduto = ficha.IdProduto,
                IdMateriaPrima = ficha.IdMateriaPrima,
                PesoDaCaixa = ficha.PesoDaCaixa,
                Embalagens = ficha.Embalagens.Select(e => new FichaTecnicaPackingDTO.EmbalagemDTO { Id = e.Id, IdItemDeEstoque = e.IdItemDeEstoque, QuantidadePorCaixa = e.QuantidadePorCaixa }).ToList()
            };
        }
    }
}
