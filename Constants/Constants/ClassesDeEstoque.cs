/*
 * Names four stock classes as display strings and exposes them through Classes.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class ClassesDeEstoque
    {
        public const string DefensivosAgricolas = "Defensivos Agrícolas";
        public const string Fertilizantes = "Fertilizantes";
        public const string NaoEspecificada = "Não Especificada";
        public const string Pecas = "Peças";

        /// <summary>
        /// A new list is built on every read, in alphabetical order, so Não Especificada comes
        /// third.
        /// </summary>
        public static List<string> Classes { get { return new List<string>() { DefensivosAgricolas, Fertilizantes, NaoEspecificada, Pecas }; } }
    }
}
