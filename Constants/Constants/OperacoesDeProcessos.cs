/*
 * Names the three operations a process can record, Inclusao, Alteracao and Exclusao, and returns
 * them in a new list on each read of Valores.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class OperacoesDeProcessos
    {
        public const string Inclusao = "Inclusão";
        public const string Alteracao = "Alteração";
        public const string Exclusao = "Exclusão";

        public static List<string> Valores
        {
            get
            {
                return new List<string> { Inclusao, Alteracao, Exclusao };
            }
        }
    }
}
