/*
 * Two shift strings, returned by Opcoes in a new list on each read, Dia first.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class Turnos
    {
        public const string Dia = "Dia";
        public const string Noite = "Noite";

        public static List<string> Opcoes { get { return new List<string>() { Dia, Noite }; } }
    }
}
