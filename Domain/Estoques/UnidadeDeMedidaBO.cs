using System;
using DataTransfer.DTO;

namespace Domain.Estoques
{
    public class UnidadeDeMedidaBO : BasicBO
    {
        public string Nome { get; set; }

        /// <summary>Sigla da unidade (KG, L, SC...), única entre as unidades.</summary>
        public string Abreviatura { get; set; }

        /// <summary>Quantas unidades base a unidade vale (SC60 = 60 KG); 1 na unidade base.</summary>
        public decimal Multiplo { get; set; } = 1;

        /// <summary>Unidade base do grupo de conversão; null quando a própria unidade é a base.</summary>
        public int? IdUnidadeBase { get; set; }

        public bool IsAtiva { get; set; } = true;

        /// <summary>Verdadeiro quando as quantidades de uma unidade convertem-se na outra: a mesma unidade ou a mesma base.</summary>
        public bool IsCompativel(int idOutraUnidade)
        {
            if (idOutraUnidade == Id)
                return true;
            var outra = Repositorio.UnidadesDeMedida.ConsultaUnidade(idOutraUnidade);
            return outra != null && (outra.IdUnidadeBase ?? outra.Id) == (IdUnidadeBase ?? Id);
        }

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
