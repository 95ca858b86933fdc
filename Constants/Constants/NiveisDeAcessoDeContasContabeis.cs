/*
 * Lists the two access levels of ledger accounts as display strings. Each read of Niveis returns a
 * new list.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class NiveisDeAcessoDeContasContabeis
    {
        public const string Publico = "Público";
        public const string Protegido = "Protegido";

        public static List<string> Niveis
        {
            get
            {
                return new List<string> { Publico, Protegido };
            }
        }
    }
}
