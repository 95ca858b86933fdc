/*
 * Defines the two integer modes for accounting sales, PelaNota and PelaFatura, and pairs each mode
 * with its label.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class ModosDeContabilizacaoDasVendas
    {
        public const int PelaNota = 1;
        public const int PelaFatura = 2;

        public static List<KeyValuePair<int, string>> Tipos
        {
            get
            {
                // The key is the int code and the value is the label, in code order 1 then 2. A
                // fresh list is returned each time.
                return new List<KeyValuePair<int, string>>
                {
                    new KeyValuePair<int, string>(ModosDeContabilizacaoDasVendas.PelaNota, "Contabilizar pelas notas"),
                    new KeyValuePair<int, string>(ModosDeContabilizacaoDasVendas.PelaFatura, "Contabilizar pela fatura")
                };
            }
        }
    }
}
