/*
 * Defines the purchase approval types as integer codes and pairs each code with its display label.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class TiposDeAprovacoesDeCompras
    {
        /// <summary>
        /// Codes start at zero, so SemAlcada equals the default value of an int field.
        /// </summary>
        public const int SemAlcada = 0;
        public const int UnicaAlcada = 1;
        public const int DuplaAlcada = 2;

        public static List<KeyValuePair<int, string>> Tipos
        {
            get
            {
                // Returns a new list ordered by code, from 0 to 2.
                return new List<KeyValuePair<int, string>>()
                {
                    new KeyValuePair<int, string>(TiposDeAprovacoesDeCompras.SemAlcada, "Sem alçada" ),
                    new KeyValuePair<int, string>(TiposDeAprovacoesDeCompras.UnicaAlcada, "Única alçada" ),
                    new KeyValuePair<int, string>(TiposDeAprovacoesDeCompras.DuplaAlcada, "Dupla alçada" ),
                };
            }
        }
    }
}
