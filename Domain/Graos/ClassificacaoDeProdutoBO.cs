using System;

namespace Domain.Graos
{
    /// <summary>
    /// Classificação de qualidade de uma amostra, na recepção (ligada a uma carga recebida) ou na
    /// expedição (ligada a um romaneio).
    /// </summary>
    public class ClassificacaoDeProdutoBO : BasicBO
    {
        public const string Recepcao = "RECEPCAO";
        public const string Expedicao = "EXPEDICAO";

        public int IdCultura { get; set; }
        public string Tipo { get; set; }
        public DateTime Data { get; set; }
        public string NumeroDaAmostra { get; set; }
        public string Placa { get; set; }
        public decimal Umidade { get; set; }
        public decimal Impureza { get; set; }
        public decimal Avariados { get; set; }
    }
}
