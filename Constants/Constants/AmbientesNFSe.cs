/*
 * Holds two environment strings; Ambientes returns a new two-item list on every read, Producao
 * first.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class AmbientesNFSe
    {
        public const string Producao = "Produção";
        public const string Homologacao = "Homologação";

        public static List<string> Ambientes { get { return new List<string>() { Producao, Homologacao }; } }
    }
}
