/*
 * Maps one processing record and its input and product items to the transfer object. The
 * record-level ParaDTO is internal so BeneficiamentosReader can reuse it. The item overload copies
 * each field one to one, including cost percentage and value.
 */
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class BeneficiamentoReader
    {
        /// <summary>O beneficiamento com os insumos e produtos e os seus custos; nulo quando não existe.</summary>
        public BeneficiamentoDTO ConsultaBeneficiamento(int id)
        {
            // Returns null rather than throwing when no record has the id.
            var beneficiamento = WorkingUnit.GetDb().Banco.Tabela<BeneficiamentoBO>().FirstOrDefault(b => b.Id == id);
            return beneficiamento == null ? null : ParaDTO(beneficiamento);
        }

        internal static BeneficiamentoDTO ParaDTO(BeneficiamentoBO beneficiamento)
        {
            // Inputs and products both go through the item overload, which is chosen by the
            // parameter type.
            return new BeneficiamentoDTO
            {
                Id = beneficiamento.Id,
                Data = beneficiamento.Data,
                Insumos = beneficiamento.Insumos.Select(ParaDTO).ToList(),
                Produtos = beneficiamento.Produtos.Select(ParaDTO).ToList()
            };
        }

        private static BeneficiamentoDTO.ItemDTO ParaDTO(BeneficiamentoBO.Item item)
        {
            return new BeneficiamentoDTO.ItemDTO
            {
                Id = item.Id,
                IdLocalDeArmazenagem = item.IdLocalDeArmazenagem,
                IdItemDeEstoque = item.IdItemDeEstoque,
                IdLote = item.IdLote,
                Quantidade = item.Quantidade,
                PercentualDoCusto = item.PercentualDoCusto,
                Valor = item.Valor
            };
        }
    }
}
