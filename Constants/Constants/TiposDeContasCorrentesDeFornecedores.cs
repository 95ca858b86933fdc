using System.Collections.Generic;

namespace Constants.Constants
{
    /// <summary>
    /// Classe de constantes para tipos de conta corrente de um fornecedor
    /// Para garantir a consistência, procure o uso destas constantes antes de criar outras
    /// Inicialmente, criada para suportar o pagamento de impostos, mas pode valer em outros casos também
    /// </summary>
    public class TiposDeContasCorrentesDeFornecedores
    {
        /// <summary>
        /// These values carry accents, so comparisons must use the exact text with "ç" and "á".
        /// </summary>
        public const string Corrente = "Corrente";
        public const string Poupanca = "Poupança";
        public const string Salario = "Salário";

        /// <summary>
        /// A fresh list is returned on each access, so adding to it here has no lasting effect.
        /// </summary>
        public static List<string> Tipos { get { return new List<string>() { Corrente, Poupanca, Salario }; } }
    }
}
