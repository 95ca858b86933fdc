/*
 * Maps a production weight to one of four band labels, and lists those labels in ascending order.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public static class FaixasDeProducaoEmbaladeiras
    {
        public const string Ate350 = "Até 350kg";
        public const string De351a400 = "351 a 400kg";
        public const string De401a550 = "401 a 550kg";
        public const string AcimaDe551 = "Acima de 551kg";

        public static List<string> Opcoes
        {
            get
            {
                return new List<string> { Ate350, De351a400, De401a550, AcimaDe551 };
            }
        }

        /// <summary>
        /// Each upper bound is inclusive: 350 gives Ate350, 400.5 gives De401a550, and any value
        /// above 550, such as 550.01, gives AcimaDe551.
        /// </summary>
        public static string ObterFaixa(decimal producao)
        {
            if (producao <= 350) return Ate350;
            if (producao <= 400) return De351a400;
            if (producao <= 550) return De401a550;
            return AcimaDe551;
        }
    }
}
