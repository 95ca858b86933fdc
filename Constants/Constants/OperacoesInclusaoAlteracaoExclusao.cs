/*
 * Three upper-case operation strings, gathered in one static list that is shared by all callers.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class OperacoesInclusaoAlteracaoExclusao
    {
        public const string Inclusao = "INCLUSAO";
        public const string Alteracao = "ALTERACAO";
        public const string Exclusao = "EXCLUSAO";

        /// <summary>
        /// Created once and shared, so any change made to this list is seen by every reader.
        /// </summary>
        public static List<string> operacoes = new List<string>() { Inclusao, Alteracao, Exclusao };

        /// <summary>
        /// An instance property returning that same static list, so it needs an object of the class
        /// and every object sees the same list.
        /// </summary>
        public List<string> Operacoes { get { return operacoes; } }
    }
}
