/*
 * Holds the string names of the actions taken when approving a purchase requisition.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class AcoesDeAprovacaoDeRequisicaoDeCompra
    {
        public const string PreAprovar = "PreAprovar";
        public const string Aprovar = "Aprovar";
        public const string Reprovar = "Reprovar";
        public const string SolicitarProvidencias = "SolicitarProvidencias";

        public static List<string> Acoes
        {
            get
            {
                // Builds a new list on each read with three of the four actions. PreAprovar is not
                // part of it.
                return new List<string> { Aprovar, Reprovar, SolicitarProvidencias };
            }
        }
    }
}
