using System;

namespace DataTransfer.DTO
{
    /// <summary>
    /// Abastecimento de um veículo (item do imobilizado) com o combustível de um local de armazenagem.
    /// CustoMedio e ValorTotal vêm da baixa de estoque do abastecimento.
    /// </summary>
    public class AbastecimentoDeCombustivelDTO
    {
        public int Id { get; set; }
        public byte[] TimeStamp { get; set; }
        public DateTime DataReferencia { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public int IdItemDeEstoque { get; set; }
        public int IdItemDeImobilizado { get; set; }
        public decimal Quantidade { get; set; }
        public decimal? Odometro { get; set; }
        public decimal? Horimetro { get; set; }
        public string Motorista { get; set; }
        public int IdContaDebito { get; set; }
        public int? IdCentroDeCusto { get; set; }
        public decimal CustoMedio { get; set; }
        public decimal ValorTotal { get; set; }

        /// <summary>Sistema de onde veio o abastecimento (OrigensDeAbastecimentos), nulo quando digitado.</summary>
        public string Origem { get; set; }
        public string IdExterno { get; set; }
    }
}
