/*
 * Five status strings, listed by Situacoes in a new list on each read.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class SituacoesCTe
    {
        /// <summary>
        /// These values are identical to those in SituacoesMDFe, so a status string compares equal
        /// across both classes.
        /// </summary>
        public const string Transmitido = "Transmitido";
        public const string Autorizado = "Autorizado";
        public const string Rejeitado = "Rejeitado";
        public const string Cancelado = "Cancelado";
        public const string Encerrado = "Encerrado";

        public static List<string> Situacoes { get { return new List<string>() { Transmitido, Autorizado, Rejeitado, Cancelado, Encerrado }; } }
    }
}
