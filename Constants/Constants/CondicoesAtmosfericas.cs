/*
 * Three weather options as display strings; Opcoes returns them in a freshly built list on each
 * read, Sem nuvens first.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class CondicoesAtmosfericas
    {
        public const string SemNuvens = "Sem nuvens";
        public const string Nublado = "Nublado";
        public const string Chuva = "Chuva";

        public static List<string> Opcoes { get { return new List<string>() { SemNuvens, Nublado, Chuva }; } }
    }
}
