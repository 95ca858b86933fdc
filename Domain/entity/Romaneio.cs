using System;
using Domain.Estoques;

namespace Domain.entity
{
    /// <summary>
    /// Romaneio de carga de grãos: a saída de um local de origem (ou da lavoura) e a chegada a um
    /// local de destino, com os pesos de cada lado antes e depois dos descontos de classificação.
    /// </summary>
    public class Romaneio : BasicBO
    {
        public int IdUsuario { get; set; }
        public DateTime DataEHora { get; set; }

        public int IdItemDeEstoque { get; set; }
        public int IdCultura { get; set; }
        public int IdAnoAgricola { get; set; }
        public string Safra { get; set; }

        /// <summary>"LAVOURA" quando a carga sai da colheita; outro texto para as demais origens.</summary>
        public string TipoDeOrigem { get; set; }
        public LoteDeEstoqueBO Lote { get; set; }
        public int? IdClassificacaoDeProduto { get; set; }

        public int? IdLocalOrigem { get; set; }
        public DateTime DataDaSaida { get; set; }
        public string NumeroNotaFiscalOrigem { get; set; }
        public decimal PesoLiquidoOrigem { get; set; }
        public decimal PesoLiquidoFinalOrigem { get; set; }

        public int? IdLocalDestino { get; set; }
        public DateTime DataDaEntrada { get; set; }
        public string NumeroNotaFiscalDestino { get; set; }
        public decimal PesoLiquidoDestino { get; set; }
        public decimal PesoLiquidoFinalDestino { get; set; }

        public string Placa { get; set; }
        public string NomeDoMotorista { get; set; }

        public string NomeDoItemDeEstoque { get; set; }
        public string CaptionDoLocalDeOrigem { get; set; }
        public string NomeDoCliente { get; set; }
        public string NomeDoLocalDeDestino { get; set; }
    }
}
