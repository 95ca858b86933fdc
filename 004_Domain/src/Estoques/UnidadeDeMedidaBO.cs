using System;
using DataTransfer.DTO;

namespace Domain.Estoques
{
    public class UnidadeDeMedidaBO : BasicBO
    {
        public string Nome { get; set; }

        /// <summary>Sigla da unidade (KG, L, SC...), única entre as unidades.</summary>
        public string Abreviatura { get; set; }

        public void Atualiza(UnidadeDeMedidaDTO dto)
        {
            if (string.IsNullOrWhiteSpace(dto.Nome))
                throw new InvalidOperationException("Informe o nome da unidade de medida!");
            if (string.IsNullOrWhiteSpace(dto.Abreviatura))
                throw new InvalidOperationException("Informe a abreviatura da unidade de medida!");
            Nome = dto.Nome.Trim();
            Abreviatura = dto.Abreviatura.Trim().ToUpperInvariant();
        }
    }
}
