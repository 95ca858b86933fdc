/*
 * Holds the two string codes for how the DANFSe is generated, ApiDoGoverno or Sistema, and lists
 * them in that order.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class MetodoGeracaoDanfse
    {
        public const string ApiDoGoverno = "1";
        public const string Sistema = "2";

        public static List<string> Metodos
        {
            get
            {
                return new List<string> { ApiDoGoverno, Sistema };
            }
        }
    }
}
