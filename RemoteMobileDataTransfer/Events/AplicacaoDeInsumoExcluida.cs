/*
 * Event that removes the input application with this Guid.
 */
using System;

namespace RemoteMobileDataTransfer.Events
{
    public class AplicacaoDeInsumoExcluida
    {
        public Guid UidAplicacao { get; set; }
    }
}
