/*
 * Names the two kinds of agricultural information an NF-e can carry, Defensivos and
 * GuiaDeTransito, and returns them in a fresh list.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class TiposDeInformacoesAgropecuariasNFe
    {
        public const string Defensivos = "Defensivos";
        public const string GuiaDeTransito = "Guia de Trânsito";

        public static List<string> Tipos
        {
            get
            {
                return new List<string> { Defensivos, GuiaDeTransito };
            }
        }
    }
}
