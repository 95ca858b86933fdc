/*
 * Lists the two ways reception costs may be charged. The strings are the same as those of
 * FormasDeCobrancaDeCustosDeArmazenagem.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class FormasDeCobrancaDeCustosDeRecepcao
    {
        public const string Monetaria = "Monetária";
        public const string RetencaoDeProduto = "Retenção de produto";

        public static List<string> Formas
        {
            get
            {
                // Built anew on each read.
                return new List<string> { Monetaria, RetencaoDeProduto };
            }
        }
    }
}
