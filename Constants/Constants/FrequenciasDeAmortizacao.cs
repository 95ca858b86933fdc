/*
 * Names five amortization frequencies and converts one of them to days or to months through two
 * parallel switches. Both methods compare against the exact constant strings, so any other text,
 * including a case or spacing difference or null, falls through to the default of 0.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class FrequenciasDeAmortizacao
    {
        public const string Mensal = "Mensal";
        public const string Bimestral = "Bimestral";
        public const string Trimestral = "Trimestral";
        public const string Semestral = "Semestral";
        public const string Anual = "Anual";

        /// <summary>
        /// Listed from the shortest period to the longest; a new list is built on each read.
        /// </summary>
        public static List<string> Itens { get { return new List<string>() { Mensal, Bimestral, Trimestral, Semestral, Anual }; } }

        /// <summary>
        /// Retorna a frequência em dias
        /// </summary>
        /// <param name="frequencia"></param>
        /// <returns></returns>
        public static int FrequenciaEmDias(string frequencia)
        {
            // Days assume a 30-day month, so Bimestral gives 60 and Semestral 180, but Anual gives
            // 365 rather than 360.
            switch (frequencia)
            {
                case Mensal:
                    return 30;
                case Bimestral:
                    return 60;
                case Trimestral:
                    return 90;
                case Semestral:
                    return 180;
                case Anual:
                    return 365;
                default:
                    // A result of 0 signals an unrecognised value, so callers should check for it
                    // before using the result as a step or a divisor.
                    return 0;
            }
        }

        /// <summary>
        /// Retorna a frequência em meses
        /// </summary>
        /// <param name="frequencia"></param>
        /// <returns></returns>
        public static int FrequenciaEmMeses(string frequencia)
        {
            // Months map directly; for example, Trimestral gives 3. Multiplying by 30 matches
            // FrequenciaEmDias for every value except Anual, where 12 × 30 = 360 against 365.
            switch (frequencia)
            {
                case Mensal:
                    return 1;
                case Bimestral:
                    return 2;
                case Trimestral:
                    return 3;
                case Semestral:
                    return 6;
                case Anual:
                    return 12;
                default:
                    return 0;
            }
        }
    }
}
