/*
 * Carries the list of input applications exchanged with the mobile app. Each entry holds ids
 * together with display names for the crop field and the item, so the app can show rows without
 * further lookups.
 */
using System;
using System.Collections.Generic;

namespace RemoteMobileDataTransfer.DTO
{
    /// <summary>As aplicações de insumos que o aplicativo mostra e altera (pelo Uid).</summary>
    public class AplicacoesDeInsumosMDTO
    {
        public List<AplicacaoMDTO> Aplicacoes { get; set; } = new List<AplicacaoMDTO>();

        public class AplicacaoMDTO
        {
            /// <summary>
            /// The same Guid identifies the application in the included, changed and excluded
            /// application events.
            /// </summary>
            public Guid UidAplicacao { get; set; }
            public int IdFicha { get; set; }
            public DateTime Data { get; set; }
            public int IdFazenda { get; set; }
            public int IdLocalDeArmazenagem { get; set; }
            public int IdLavoura { get; set; }
            public string Lavoura { get; set; }
            public int IdItemDeEstoque { get; set; }
            public string Item { get; set; }
            public decimal Area { get; set; }
            public decimal Dose { get; set; }
            public decimal QuantidadeTotal { get; set; }
        }
    }
}
