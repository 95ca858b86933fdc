using System;

namespace Domain.Financeiro
{
    /// <summary>Conta a receber: previsão ("Previsao") ou título ("Titulo"), de um cliente, com o seu vencimento e valor.</summary>
    public class ContaAReceberBO : BasicBO
    {
        public string Tipo { get; set; }
        public int IdEmpresa { get; set; }
        public int IdCliente { get; set; }
        public string Origem { get; set; }
        public string Descricao { get; set; }
        public DateTime DataDeVencimento { get; set; }
        public decimal ValorPrincipal { get; set; }
        public bool IsLiquidada { get; set; }
    }
}
