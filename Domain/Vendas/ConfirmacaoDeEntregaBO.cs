using System;

namespace Domain.Vendas
{
    /// <summary>Confirmação de uma entrega de grãos de um contrato; sem nota fiscal de saída, está disponível para faturamento.</summary>
    public class ConfirmacaoDeEntregaBO : BasicBO
    {
        public int IdContratoDeVenda { get; set; }
        public int? IdPesagem { get; set; }
        public DateTime Data { get; set; }
        public decimal Quantidade { get; set; }
        public int? IdNotaFiscalDeSaida { get; set; }
    }
}
