using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;

namespace Domain.Graos
{
    /// <summary>
    /// Tabela de classificação de grãos: as faixas de cada característica medida e o percentual do
    /// peso líquido que cada faixa desconta.
    /// </summary>
    public class TabelaDeClassificacaoDeGraosBO : BasicBO
    {
        public string Nome { get; set; }
        public int? IdCultura { get; set; }
        public List<TabelaDeClassificacaoDeGraosDTO.FaixaDTO> Faixas { get; set; } = new List<TabelaDeClassificacaoDeGraosDTO.FaixaDTO>();

        public void Atualiza(TabelaDeClassificacaoDeGraosDTO dto)
        {
            if (string.IsNullOrWhiteSpace(dto.Nome))
                throw new InvalidOperationException("Informe o nome da tabela de classificação!");
            Nome = dto.Nome.Trim();
            IdCultura = dto.IdCultura;
            Faixas = (dto.Faixas ?? new List<TabelaDeClassificacaoDeGraosDTO.FaixaDTO>()).Select(f => new TabelaDeClassificacaoDeGraosDTO.FaixaDTO
            {
                Caracteristica = f.Caracteristica?.Trim().ToUpperInvariant(),
                ValorInicial = f.ValorInicial,
                ValorFinal = f.ValorFinal,
                PercentualDeDesconto = f.PercentualDeDesconto
            }).ToList();
        }

        /// <summary>O percentual da faixa da característica que contém o valor medido; zero fora das faixas.</summary>
        public decimal PercentualDeDesconto(string caracteristica, decimal valor)
        {
            var faixa = Faixas.FirstOrDefault(f => f.Caracteristica == caracteristica && f.ValorInicial <= valor && valor <= f.ValorFinal);
            return faixa == null ? 0 : faixa.PercentualDeDesconto;
        }
    }
}
