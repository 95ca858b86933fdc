using System;

namespace DataTransfer.DTO
{
    /// <summary>
    /// Carga de grãos recebida num local de armazenagem: pesagem, classificação, descontos e frete.
    /// PesoLiquido, os descontos e PesoLiquidoFinal são calculados ao salvar.
    /// </summary>
    public class RomaneioDeEntradaDTO
    {
        public int Id { get; set; }

        public string NumeroDoTicket { get; set; }

        public DateTime Data { get; set; }

        public int IdAnoAgricola { get; set; }

        public string Safra { get; set; }

        public int IdCultura { get; set; }

        public int IdItemDeEstoque { get; set; }

        public int IdLocalDeArmazenagem { get; set; }

        public int? IdLote { get; set; }

        /// <summary>"LAVOURA" para a colheita própria; outro texto para as demais origens.</summary>
        public string TipoDeOrigem { get; set; }

        public string Placa { get; set; }

        public string NomeDoMotorista { get; set; }

        public decimal PesoBruto { get; set; }

        public decimal Tara { get; set; }

        public decimal Umidade { get; set; }

        public decimal Impureza { get; set; }

        public int? IdTabelaDeClassificacao { get; set; }

        public int? IdClassificacaoDeProduto { get; set; }

        public decimal ValorLiquidoFrete { get; set; }

        public decimal PesoLiquido { get; set; }

        public decimal DescontoDeUmidade { get; set; }

        public decimal DescontoDeImpureza { get; set; }

        public decimal PesoLiquidoFinal { get; set; }
    }
}
