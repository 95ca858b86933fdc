/*
 * Records one input-application sheet for a crop year, farm and storage location, listing per
 * lavoura the item, area, dose and total quantity; nothing here computes QuantidadeTotal from Area
 * and Dose.
 */
using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    public class FichaDeAplicacaoDeInsumosDTO
    {
        public int Id { get; set; }
        public int IdAnoAgricola { get; set; }
        public int IdFazenda { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public DateTime DataDaAplicacao { get; set; }
        public string Responsavel { get; set; }
        public List<AplicacaoDTO> Aplicacoes { get; set; } = new List<AplicacaoDTO>();

        public class AplicacaoDTO
        {
            public int Id { get; set; }
            /// <summary>
            /// A Guid alongside the int Id; nothing here assigns either, so a new line holds
            /// Guid.Empty until it is set.
            /// </summary>
            public Guid Uid { get; set; }
            public int IdLavoura { get; set; }
            public int IdItemDeEstoque { get; set; }
            public decimal Area { get; set; }
            public decimal Dose { get; set; }
            public decimal QuantidadeTotal { get; set; }
        }
    }
}
