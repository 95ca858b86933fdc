using System;

namespace Domain.Evento
{
    /// <summary>
    /// Evento de estoque: o saldo de uma ficha mudou a partir de uma data. É publicado depois da
    /// confirmação da transação que o gerou.
    /// </summary>
    public class EventoBO : BasicBO
    {
        public const string SaldoDeEstoque = "SaldoDeEstoque";

        public string Tipo { get; set; }
        public DateTime DataEHora { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public int IdItemDeEstoque { get; set; }
        public int? IdLote { get; set; }
        public DateTime DataReferencia { get; set; }
        public decimal Saldo { get; set; }
        public decimal CustoMedio { get; set; }
        public DateTime? DataEHoraDaPublicacao { get; set; }
    }
}
