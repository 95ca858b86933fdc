using System;

namespace Domain.Graos
{
    /// <summary>Leitura do medidor de umidade de uma amostra, ligada ou não a uma carga recebida.</summary>
    public class DeterminacaoDeUmidadeBO : BasicBO
    {
        public DateTime DataEHora { get; set; }
        public string NomeDoProduto { get; set; }
        public string NumeroDaAmostra { get; set; }
        public decimal Umidade { get; set; }
        public decimal? Temperatura { get; set; }
        public decimal? PesoHectolitrico { get; set; }
        public int? IdRomaneioDeEntrada { get; set; }
    }
}
