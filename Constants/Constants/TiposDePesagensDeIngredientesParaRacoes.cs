/*
 * Four weighing types as strings; Tipos returns them in a fresh list on each read, with
 * Medicamentos first, then Micro, Meso and Macro.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class TiposDePesagensDeIngredientesParaRacoes
    {
        public const string Medicamentos = "Medicamentos";
        public const string Micro = "Micro";
        public const string Meso = "Meso";
        public const string Macro = "Macro";

        public static List<string> Tipos { get { return new List<string>() { Medicamentos, Micro, Meso, Macro }; } }
    }
}
