/*
 * Four due-date adjustment choices as display strings, listed by Itens.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class TiposDeAjustesDeVencimento
    {
        public const string Manter = "Manter";
        public const string Antecipar = "Antecipar";
        public const string Adiar = "Adiar";
        public const string AlterarManualmente = "Alterar manualmente";

        /// <summary>
        /// Returns a new list on each read; AlterarManualmente contains a space, so match it by its
        /// constant rather than retyping it.
        /// </summary>
        public static List<string> Itens { get { return new List<string>() { Manter, Antecipar, Adiar, AlterarManualmente }; } }
    }
}
