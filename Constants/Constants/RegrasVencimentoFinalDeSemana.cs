/*
 * Pairs three integer rule codes with display labels through Tipos.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class RegrasVencimentoFinalDeSemana
    {
        /// <summary>
        /// Codes start at 0, so an unset int field already selects AceitarComAviso.
        /// </summary>
        public const int AceitarComAviso = 0;
        public const int AceitarSemAviso = 1;
        public const int RejeitarComAviso = 2;

        public static List<KeyValuePair<int, string>> Tipos
        {
            get
            {
                // Each read builds a new list in code order 0, 1, 2, with each label matching its
                // constant name.
                return new List<KeyValuePair<int, string>>()
                {
                    new KeyValuePair<int, string>(AceitarComAviso, "Aceitar com aviso"),
                    new KeyValuePair<int, string>(AceitarSemAviso, "Aceitar sem aviso"),
                    new KeyValuePair<int, string>(RejeitarComAviso, "Rejeitar com aviso")
                };
            }
        }
    }
}
