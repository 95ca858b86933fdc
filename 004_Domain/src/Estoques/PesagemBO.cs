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
    }
}
