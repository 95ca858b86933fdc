/*
 * Two upper-case budget level strings, exposed through Niveis.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class NiveisDeOrcamentosAgricolas
    {
        public const string Tatico = "TATICO";
        public const string Operacional = "OPERACIONAL";

        public static List<string> Niveis
        {
            get
            {
                // Returns a new list on each call, TATICO before OPERACIONAL, so a caller can
                // modify it without affecting other callers.
                return new List<string>()
                {
                    Tatico, Operacional
                };
            }
        }
    }
}
