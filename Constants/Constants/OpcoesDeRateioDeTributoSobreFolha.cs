/*
 * Two option strings whose values equal their constant names, listed by Valores in a new list on
 * each read.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class OpcoesDeRateioDeTributoSobreFolha
    {
        public const string ProporcionalAosSalarios = "ProporcionalAosSalarios";
        public const string RepeticaoDoMesAnterior = "RepeticaoDoMesAnterior";

        public static List<string> Valores { get { return new List<string>() { ProporcionalAosSalarios, RepeticaoDoMesAnterior }; } }
    }
}
