using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>
    /// Uma ordem de serviço no relatório detalhado de operações agrícolas: insumos previstos e
    /// retirados, mão de obra, máquinas e combustível, com o custo total e por hectare.
    /// </summary>
    public class OperacaoAgricolaDetalhadaDTO
    {
        public int IdOrdemDeServico { get; set; }
        public DateTime DataDeEmissao { get; set; }
        public string Situacao { get; set; }
        public string Safra { get; set; }
        public string Fazenda { get; set; }
        public string Operacao { get; set; }
        public string Lavouras { get; set; }
        public decimal Area { get; set; }
        public List<InsumoDTO> Insumos { get; set; } = new List<InsumoDTO>();
        public decimal HorasDeMaoDeObra { get; set; }
        public decimal ProducaoDeMaoDeObra { get; set; }
        public decimal HorasDeMaquina { get; set; }
        public decimal AreaTrabalhada { get; set; }
        public decimal QuantidadeDeCombustivel { get; set; }
        public decimal ValorDoCombustivel { get; set; }
        public decimal CustoTotal { get; set; }
        public decimal CustoPorHa { get; set; }

        public class InsumoDTO
        {
            public string Item { get; set; }
            public decimal QuantidadePrevista { get; set; }
            public decimal QuantidadeRetirada { get; set; }
            public decimal Valor { get; set; }
        }
    }
}
