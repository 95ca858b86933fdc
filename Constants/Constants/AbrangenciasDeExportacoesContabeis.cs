/*
 * Defines the two string codes for the scope of accounting exports and exposes them both as a
 * plain list and as code-to-label pairs for selection lists.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class AbrangenciasDeExportacoesContabeis
    {
        public const string Completa = "1";
        public const string PagamentosERecebimentos = "2";

        public static List<string> Abrangencias
        {
            get
            {
                return new List<string> { Completa, PagamentosERecebimentos };
            }
        }

        public static List<KeyValuePair<string, string>> Opcoes
        {
            get
            {
                // Pairs each code with its Portuguese label. A new list is built on every read, so
                // callers may change it freely.
                return new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>(AbrangenciasDeExportacoesContabeis.Completa, "Todos os lançamentos"),
                    new KeyValuePair<string, string>(AbrangenciasDeExportacoesContabeis.PagamentosERecebimentos, "Apenas pagamentos e recebimentos")
                };
            }
        }
    }
}
