/*
 * Offers two integer calculation methods, both as bare codes in Valores and as code–label pairs in
 * Opcoes.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class MetodosDeCalculoDeFaturasDeContratos
    {
        /// <summary>
        /// Codes start at 1, so an unset int of 0 is not a valid method.
        /// </summary>
        public const int PrecoDoContrato = 1;
        public const int ValorDasNotasFiscais = 2;

        /// <summary>
        /// Keep Valores and Opcoes in step when adding a method, because each one lists the codes
        /// separately.
        /// </summary>
        public static List<int> Valores { get { return new List<int>() { PrecoDoContrato, ValorDasNotasFiscais }; } }

        public static List<KeyValuePair<int, string>> Opcoes
        {
            get
            {
                // Built anew on each read; the first label describes contract price multiplied by
                // confirmed quantity.
                return new List<KeyValuePair<int, string>>()
                {
                    new KeyValuePair<int, string>(PrecoDoContrato, "Preço do contrato x Quantidade confirmada"),
                    new KeyValuePair<int, string>(ValorDasNotasFiscais, "Valor das notas fiscais")
                };
            }
        }
    }
}
