using System.Collections.Generic;

namespace Constants.Constants
{
    public class MetodosDeRateioDeOrcamentosAgricolas
    {
        public const string Area = "AREA";
        public const string Receita = "RECEITA";
        /// <summary>
        /// The empty string stands for no selection made, and is listed last in Niveis.
        /// </summary>
        public const string Selecione = "";

        /// <summary>
        /// Despite the name, this lists apportioning methods; a new list is built on each read.
        /// </summary>
        public static List<string> Niveis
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
