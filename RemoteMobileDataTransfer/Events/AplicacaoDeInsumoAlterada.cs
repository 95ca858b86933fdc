/*
 * Event that changes an existing input application, found by UidAplicacao. Every editable value is
 * non-nullable, so each one is always sent.
 */
using System;

namespace RemoteMobileDataTransfer.Events
{
    public class AplicacaoDeInsumoAlterada
    {
        public Guid UidAplicacao { get; set; }
        public int IdLavoura { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public DateTime Data { get; set; }
        public int IdItemDeEstoque { get; set; }
        public decimal Area { get; set; }
        public decimal Dose { get; set; }
        public decimal QuantidadeTotal { get; set; }
    }
}
