using System;

namespace DataAccess.DBView
{
    /// <summary>Uma partida de débito de um item de nota fiscal de fornecedor: a despesa, por conta e centro de custo.</summary>
    public class BIDespesaDBView
    {
        public int IdNotaFiscal { get; set; }
        public DateTime DataDeEntrada { get; set; }
        public int NumeroNotaFiscal { get; set; }
        public string Empresa { get; set; }
        public string Fornecedor { get; set; }
        public string Produto { get; set; }
        public string Classificacao { get; set; }
        public string ContaContabil { get; set; }
        public string CentroDeCusto { get; set; }
        public string UnidadeDeNegocio { get; set; }
        public decimal Valor { get; set; }
    }
}
