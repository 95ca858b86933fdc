/*
 * Carries a balance for one account id and date, passing every assigned date through the ToUtc
 * extension.
 */
using Infra.TypeExtension;
using System;

namespace DataTransfer.DTO
{
    public class ConciliacaoDeSaldoDTO
    {
        private DateTime data;

        public int IdContaCorrente { get; set; }
        public DateTime Data
        {
            get
            {
                return data;
            }
            set
            {
                // Conversion runs only on assignment, so the getter returns the stored converted
                // value.
                data = value.ToUtc();
            }
        }
        public decimal Saldo { get; set; }


    }
}
