/*
 * Pairs two integer codes with display labels through Tipos.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class CriteriosNumeroDocumentoBoletos
    {
        /// <summary>
        /// Codes start at 1, so an unset int of 0 matches neither option.
        /// </summary>
        public const int IdContaAPagar = 1;
        public const int NumeroNotaFiscal = 2;

        public static List<KeyValuePair<int, string>> Tipos
        {
            get
            {
                // Each read returns a new list with the codes as keys and the labels as values.
                return new List<KeyValuePair<int, string>>()
                {
                    new KeyValuePair<int, string>(IdContaAPagar, "Id do título"),
                    new KeyValuePair<int, string>(NumeroNotaFiscal, "Número da nota fiscal"),
                };
            }
        }
    }
}
