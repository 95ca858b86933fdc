using System;

namespace DataTransfer.DTO
{
    /// <summary>Classificação de qualidade de uma amostra de produto, na recepção ou na expedição.</summary>
    public class ClassificacaoDeProdutoDTO
    {
        public int Id { get; set; }

        public int IdCultura { get; set; }

        /// <summary>"RECEPCAO" ou "EXPEDICAO".</summary>
        public string Tipo { get; set; }

        public DateTime Data { get; set; }

        public string NumeroDaAmostra { get; set; }

        public string Placa { get; set; }

        public decimal Umidade { get; set; }

        public decimal Impureza { get; set; }

        public decimal Avariados { get; set; }

        /// <summary>A carga que usa a classificação; nulo quando não há.</summary>
        public int? IdRomaneio { get; set; }
    }
}
