/*
 * Lists, as display strings, the two ways storage costs may be charged.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class FormasDeCobrancaDeCustosDeArmazenagem
    {
        public const string Monetaria = "Monetária";
        public const string RetencaoDeProduto = "Retenção de produto";

        public static List<string> Formas
        {
            get
            {
                // A new list is built on every read, so changing it affects no other caller.
                return new List<string> { Monetaria, RetencaoDeProduto };
            }
        }
    }
}
