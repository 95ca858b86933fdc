/*
 * Carries service orders for the mobile app, each with its farm, operation, status and approval
 * count and a nested list of inputs. Ids and display names travel together.
 */
using System;
using System.Collections.Generic;

namespace RemoteMobileDataTransfer.DTO
{
    /// <summary>As ordens de serviço abertas, com os insumos a retirar e as aprovações.</summary>
    public class OrdensDeServicosMDTO
    {
        public List<OrdemMDTO> Ordens { get; set; } = new List<OrdemMDTO>();

        public class OrdemMDTO
        {
            public int IdOrdem { get; set; }
            public DateTime DataDeEmissao { get; set; }
            public int IdFazenda { get; set; }
            public string Fazenda { get; set; }
            public int IdOperacaoAgricola { get; set; }
            public string Operacao { get; set; }
            public string Situacao { get; set; }
            public int NumeroDeAprovacoes { get; set; }
            public bool IsTerceirizada { get; set; }
            /// <summary>
            /// Starts empty and not null, as Ordens does, so an order without inputs still has a
            /// usable list.
            /// </summary>
            public List<InsumoMDTO> Insumos { get; set; } = new List<InsumoMDTO>();
        }

        public class InsumoMDTO
        {
            public int IdItemDeEstoque { get; set; }
            public string Item { get; set; }
            public decimal QuantidadePrevista { get; set; }
            public decimal QuantidadeRetirada { get; set; }
            /// <summary>
            /// Sent as its own value next to the planned and withdrawn quantities; nothing here
            /// derives it from them.
            /// </summary>
            public decimal SaldoARetirar { get; set; }
        }
    }
}
