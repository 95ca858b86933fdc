/*
 * Lists the ways a fixed asset can be contracted, Comodato, Locacao or PrestacaoDeServico, as
 * display strings. Opcoes builds a new list on each read.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class TiposDeContratacaoDeImobilizado
    {
        public const string Comodato = "Comodato";
        public const string Locacao = "Locação";
        public const string PrestacaoDeServico = "Prestação de Serviço";

        public static List<string> Opcoes
        {
            get
            {
                return new List<string> { Comodato, Locacao, PrestacaoDeServico };
            }
        }
    }
}
