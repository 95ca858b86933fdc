/*
 * Five status strings with the same values as SituacoesCTe, enumerated by Situacoes.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class SituacoesMDFe
    {
        public const string Transmitido = "Transmitido";
        public const string Autorizado = "Autorizado";
        public const string Rejeitado = "Rejeitado";
        public const string Cancelado = "Cancelado";
        public const string Encerrado = "Encerrado";

        /// <summary>
        /// Built anew on every read, in the same order as the constants are declared.
        /// </summary>
        public static List<string> Situacoes { get { return new List<string>() { Transmitido, Autorizado, Rejeitado, Cancelado, Encerrado }; } }
    }
}
