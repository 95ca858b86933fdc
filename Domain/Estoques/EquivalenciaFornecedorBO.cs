using System;
using DataTransfer.DTO;

namespace Domain.Estoques
{
    /// <summary>
    /// O código de um fornecedor (Valor) numa classe de cadastro e o Id do cadastro equivalente.
    /// </summary>
    public class EquivalenciaFornecedorBO : BasicBO
    {
        public int IdFornecedor { get; set; }
        public string Classe { get; set; }
        public string Valor { get; set; }
        public int IdEquivalente { get; set; }

        /// <summary>Copia a equivalência; a de item de estoque exige um item existente.</summary>
        public void Atualiza(EquivalenciasFornecedorDTO.Item dto)
        {
            if (dto.IdFornecedor <= 0)
                throw new InvalidOperationException("Informe o fornecedor da equivalência!");
            if (string.IsNullOrWhiteSpace(dto.Classe) || string.IsNullOrWhiteSpace(dto.Valor))
                throw new InvalidOperationException("Informe a classe e o código do fornecedor da equivalência!");
            if (dto.Classe == "ItemDeEstoque" && Repositorio.ItensDeEstoque.Consulta(dto.IdEquivalente) == null)
                throw new InvalidOperationException("Item de estoque não encontrado!");
            IdFornecedor = dto.IdFornecedor;
            Classe = dto.Classe;
            Valor = dto.Valor.Trim();
            IdEquivalente = dto.IdEquivalente;
        }
    }
}
