/*
 * Market types, Interno or Externo, as display strings. Opcoes returns them in a new list on each
 * call.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class TiposDeMercado
    {
        public const string Interno = "Interno";
        public const string Externo = "Externo";

        public static List<string> Opcoes
        {
            get
            {
                return new List<string> { Interno, Externo };
            }
        }
    }
}
