/*
 * Validates a lot's incoming data and then copies it. A saved lot keeps its stock item, the number
 * is required, validity may not precede manufacture, and the item must exist. Every check runs
 * before any field is assigned, so a rejected update leaves the lot unchanged.
 */
using System;
using DataTransfer.DTO;

namespace Domain.Estoques
{
    /// <summary>
    /// Lote de um item de estoque; o número é único por item.
    /// </summary>
    public class LoteDeEstoqueBO : BasicBO
    {
        public int IdItemDeEstoque { get; set; }
        public string Numero { get; set; }
        public string Descricao { get; set; }
        public DateTime? DataDeFabricacao { get; set; }
        public DateTime? DataDeValidade { get; set; }

        /// <summary>Copia os dados do lote; o item de um lote já gravado não muda.</summary>
        public void Atualiza(LoteDeEstoqueDTO dto)
        {
            // Id 0 marks a new lot, which may take any item; a saved lot of item 5 rejects a DTO
            // naming item 7.
            if (Id != 0 && dto.IdItemDeEstoque != IdItemDeEstoque)
                throw new InvalidOperationException("O item de estoque de um lote não pode ser alterado!");
            if (string.IsNullOrWhiteSpace(dto.Numero))
                throw new InvalidOperationException("Informe o número do lote!");
            // Either date missing skips this check; equal dates pass.
            if (dto.DataDeFabricacao != null && dto.DataDeValidade != null && dto.DataDeValidade < dto.DataDeFabricacao)
                throw new InvalidOperationException("A validade do lote é anterior à sua fabricação!");
            if (Repositorio.ItensDeEstoque.Consulta(dto.IdItemDeEstoque) == null)
                throw new InvalidOperationException("Item de estoque não encontrado!");

            IdItemDeEstoque = dto.IdItemDeEstoque;
            Numero = dto.Numero.Trim();
            Descricao = dto.Descricao;
            DataDeFabricacao = dto.DataDeFabricacao;
            DataDeValidade = dto.DataDeValidade;
        }
    }
}
