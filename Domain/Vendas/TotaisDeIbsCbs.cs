/*
 * Plain data holder for the IBS and CBS totals of a sale: one shared base value, an IBS group
 * split into state and municipal subgroups, and a CBS group. Nothing is computed here, so every
 * figure is whatever the caller assigns.
 */
namespace Domain.Vendas
{
    /// <summary>Totais de IBS e CBS de uma nota (grupo IBSCBSTot da NF-e).</summary>
    public class TotaisDeIbsCbs
    {
        public decimal VBCIBSCBS { get; set; }
        /// <summary>
        /// Null until assigned, since no group is created with the object, so readers must check it
        /// before reaching GIBSUF or GIBSMun.
        /// </summary>
        public TotaisDoIbs GIBS { get; set; }
        public TotaisDaCbs GCBS { get; set; }

        public class TotaisDoIbs
        {
            public TotaisDoIbsUf GIBSUF { get; set; }
            public TotaisDoIbsMun GIBSMun { get; set; }
            public decimal VIBS { get; set; }
            public decimal VCredPres { get; set; }
            public decimal VCredPresCondSus { get; set; }
        }

        public class TotaisDoIbsUf
        {
            public decimal VDif { get; set; }
            public decimal VDevTrib { get; set; }
            public decimal VIBSUF { get; set; }
        }

        public class TotaisDoIbsMun
        {
            public decimal VDif { get; set; }
            public decimal VDevTrib { get; set; }
            public decimal VIBSMun { get; set; }
        }

        public class TotaisDaCbs
        {
            public decimal VDif { get; set; }
            public decimal VDevTrib { get; set; }
            public decimal VCBS { get; set; }
            public decimal VCredPres { get; set; }
            public decimal VCredPresCondSus { get; set; }
        }
    }
}
