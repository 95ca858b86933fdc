using System;

namespace DataTransfer.DTO
{
    /// <summary>Leitura do medidor de umidade de uma amostra; IdRomaneioDeEntrada liga-a à carga.</summary>
    public class DeterminacaoDeUmidadeDTO
    {
        public int Id { get; set; }

        public byte[] TimeStamp { get; set; }

        public DateTime DataEHora { get; set; }

        public string NomeDoProduto { get; set; }

        public string NumeroDaAmostra { get; set; }

        public decimal Umidade { get; set; }

        public decimal? Temperatura { get; set; }

        public decimal? PesoHectolitrico { get; set; }

        public int? IdRomaneioDeEntrada { get; set; }
    }
}
