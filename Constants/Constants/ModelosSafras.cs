/*
 * Pairs two string codes with labels that name the three seasons in each model.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class ModelosSafras
    {
        /// <summary>
        /// The codes are strings, not ints, so comparisons must use "1" and "2" as text.
        /// </summary>
        public const string Modelo1 = "1";
        public const string Modelo2 = "2";

        public static List<KeyValuePair<string, string>> Tipos
        {
            get
            {
                // Returns a new list on every read, keyed by code.
                return new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>(Modelo1, "VERÃO, SAFRINHA, INVERNO"),
                    new KeyValuePair<string, string>(Modelo2, "PRIMEIRA, SEGUNDA, TERCEIRA")
                };
            }
        }
    }
}
