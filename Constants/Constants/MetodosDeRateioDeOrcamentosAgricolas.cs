using System.Collections.Generic;

namespace Constants.Constants
{
    public class MetodosDeRateioDeOrcamentosAgricolas
    {
        public const string Area = "AREA";
        public const string Receita = "RECEITA";
        /// <summary>
        /// The empty string stands for no selection made, and is listed last in Metodos.
        /// </summary>
        public const string Selecione = "";

        /// <summary>
        /// A new list is built on each read.
        /// </summary>
        public static List<string> Metodos
        {
            get
            {
                return new List<string>()
                {
                    Area, Receita, Selecione
                };
            }
        }
    }
}
