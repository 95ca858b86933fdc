/*
 * Agricultural service order with status, approval count, per-area value, optional purchase order
 * and payment status; the lists of plots, inputs and fixed-asset ids start empty.
 */
using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Ordem de serviço agrícola: operação, lavouras com a área de cada uma e insumos previstos.</summary>
    public class OrdemDeServicoDTO
    {
        public int Id { get; set; }
        public byte[] TimeStamp { get; set; }
        public string Situacao { get; set; }
        public DateTime DataDeEmissao { get; set; }
        public int IdAnoAgricola { get; set; }
        public string Safra { get; set; }
        public int IdFazenda { get; set; }
        public int IdCultura { get; set; }
        public int IdOperacaoAgricola { get; set; }
        public string NomeDaFazenda { get; set; }
        public string NomeDaOperacao { get; set; }
        /// <summary>
        /// Stored separately; nothing here sums the plots' Area into it, so plots of 12.5 and 7.5
        /// match a total of 20 only if the filler sets it.
        /// </summary>
        public decimal AreaTotal { get; set; }
        public string Observacao { get; set; }
        public int NumeroDeAprovacoes { get; set; }
        public DateTime? DataDeEncerramento { get; set; }
        /// <summary>
        /// ValorPorHa is stored as given, not derived from AreaTotal here.
        /// </summary>
        public decimal ValorPorHa { get; set; }
        public int? IdOrdemDeCompra { get; set; }
        public string SituacaoDePagamento { get; set; }
        public List<LavouraDTO> Lavouras { get; set; } = new List<LavouraDTO>();
        public List<InsumoDTO> Insumos { get; set; } = new List<InsumoDTO>();
        public List<int> IdsItensDeImobilizado { get; set; } = new List<int>();

        public class LavouraDTO
        {
            public int IdLavoura { get; set; }
            public string Nome { get; set; }
            public decimal Area { get; set; }
        }

        public class InsumoDTO
        {
            public int Id { get; set; }
            public int IdItemDeEstoque { get; set; }
            public string Nome { get; set; }
            /// <summary>
            /// Dose and Quantidade are independent; nothing here multiplies dose by area to get the
            /// quantity.
            /// </summary>
            public decimal Dose { get; set; }
            public decimal Quantidade { get; set; }
        }
    }
}
