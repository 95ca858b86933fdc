using System;
using System.Linq;
using DataAccess.Context;
using Domain.ContabilidadeGerencial;
using Newtonsoft.Json;

namespace Domain.Imobilizado
{
    /// <summary>
    /// Item do inventário do imobilizado (máquina, veículo, equipamento): a aquisição e os dados da
    /// sua depreciação (taxa anual, taxa de valor residual e contas de débito e de crédito).
    /// </summary>
    public class ItemDeImobilizadoBO : BasicBO
    {
        public string Nome { get; set; }
        public int IdEmpresa { get; set; }
        public bool Ativo { get; set; }

        /// <summary>Dono do bem (cliente/fornecedor), quando o bem é de terceiros.</summary>
        public int? IdProprietario { get; set; }

        [JsonIgnore]
        public ClienteFornecedorBO Proprietario
        {
            get { return WorkingUnit.GetDb().Banco.Tabela<ClienteFornecedorBO>().FirstOrDefault(c => c.Id == IdProprietario); }
        }

        /// <summary>Item da nota fiscal de compra pela qual o bem entrou.</summary>
        public int? IdItemDeNotaFiscalDeFornecedor { get; set; }

        public DateTime DataDeAquisicao { get; set; }
        public decimal ValorDeAquisicao { get; set; }

        /// <summary>Taxa anual de depreciação, em % do valor de aquisição.</summary>
        public decimal TaxaDeDepreciacao { get; set; }

        /// <summary>Parte do valor de aquisição que não é depreciada, em %.</summary>
        public decimal TaxaDeValorResidual { get; set; }

        public int? IdContaDebitoDepreciacao { get; set; }
        public int? IdContaCreditoDepreciacao { get; set; }
    }
}
