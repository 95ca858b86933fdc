/*
 * Two upper-case criterion strings, listed by Criterios in a new list on every read, Origem first.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class CriteriosDePesoEClassificacaoDeContratos
    {
        public const string Origem = "ORIGEM";
        public const string Destino = "DESTINO";

        public static List<string> Criterios { get { return new List<string>() { Origem, Destino }; } }
    }
}
