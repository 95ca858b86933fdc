/*
 * Looks up a single manufacturing record with its ingredients and their values. The mapping is
 * internal static so FabricacoesReader can reuse it, which keeps single and list results in the
 * same shape.
 */
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class FabricacaoReader
    {
        /// <summary>A fabricação com os ingredientes e os seus custos; nula quando não existe.</summary>
        public FabricacaoDTO ConsultaFabricacao(int id)
        {
            // Returns null when no record has the id, which skips the mapping.
            var fabricacao = WorkingUnit.GetDb().Banco.Tabela<FabricacaoBO>().FirstOrDefault(f => f.Id == id);
            return fabricacao == null ? null : ParaDTO(fabricacao);
        }

        /// <summary>
        /// Copies the produced line (location, item, lot, quantity, value) and, for each
        /// ingredient, the same fields plus its own id. Nothing is computed here: values come as
        /// stored, and no total of ingredient values is checked against Valor.
        /// </summary>
        internal static FabricacaoDTO ParaDTO(FabricacaoBO fabricacao)
        {
            return new FabricacaoDTO
            {
                Id = fabricacao.Id,
                Data = fabricacao.Data,
                IdLocalDeArmazenagem = fabricacao.IdLocalDeArmazenagem,
                IdItemDeEstoque = fabricacao.IdItemDeEstoque,
                IdLote = fabricacao.IdLote,
                Quantidade = fabricacao.Quantidade,
                Valor = fabricacao.Valor,
                Ingredientes = fabricacao.Ingredientes.Select(i => new FabricacaoDTO.IngredienteDTO
                {
                    Id = i.Id,
                    IdLocalDeArmazenagem = i.IdLocalDeArmazenagem,
                    IdItemDeEstoque = i.IdItemDeEstoque,
                    IdLote = i.IdLote,
                    Quantidade = i.Quantidade,
                    Valor = i.Valor
                }).ToList()
            };
        }
    }
}
