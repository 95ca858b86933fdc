/*
 * Defines two scope strings, the second a longer label naming condominium or partnership, and
 * exposes both through Valores.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class AbrangenciasDoLCDPR
    {
        public const string Individual = "Individual";
        public const string Grupo = "Grupo (condomínio ou parceria)";

        /// <summary>
        /// Builds a new list on each read, so a caller can change it without affecting other
        /// callers.
        /// </summary>
        public static List<string> Valores { get { return new List<string>() { Individual, Grupo }; } }
    }
}
