/*
 * Lists the pressure units offered for sprayers, with Nenhuma as the first option, for no unit.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class UnidadesDePressaoDePulverizadores
    {
        public const string Nenhuma = "";
        public const string PSI = "PSI";
        public const string BAR = "BAR";

        public static List<string> Opcoes
        {
            get
            {
                // A new list is returned on each read.
                return new List<string> { Nenhuma, PSI, BAR };
            }
        }
    }
}
