using System;

namespace Domain.Estoques
{
    /// <summary>Pesagem feita numa balança: peso bruto e tara do veículo.</summary>
    public class PesagemBO : BasicBO
    {
        public int IdBalanca { get; set; }
        public DateTime DataEHora { get; set; }
        public string Placa { get; set; }
        public decimal PesoBruto { get; set; }
        public decimal Tara { get; set; }
        public int? IdItemDeEstoque { get; set; }
        public bool IsEncerrada { get; set; }
        public bool IsCancelada { get; set; }

        /// <summary>Pesagem de saída (expedição), não de recebimento.</summary>
        public bool IsExpedicao { get; set; }

        /// <summary>Pesagem sem documento (serviço de balança a terceiros).</summary>
        public bool IsPesagemAvulsa { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public decimal? PesoLiquido
        {
            get { return PesoBruto - Tara; }
        }

        /// <summary>Quantidade das notas fiscais de entrada já ligadas à pesagem (preenchida por quem a consulta).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public decimal PesoVinculadoEntrada { get; set; }
    }
}
