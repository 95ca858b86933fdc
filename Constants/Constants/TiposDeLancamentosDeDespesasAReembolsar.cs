/*
 * Three entry type strings, listed by Tipos in a new list on each read, Despesa first.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class TiposDeLancamentosDeDespesasAReembolsar
    {
        public const string Despesa = "Despesa";
        public const string Adiantamento = "Adiantamento";
        public const string Recebimento = "Recebimento";

        public static List<string> Tipos { get { return new List<string>() { Despesa, Adiantamento, Recebimento }; } }
    }
}
