using System.Collections.Generic;

namespace Constants.Constants
{
    /// <summary>
    /// Classe de constantes para o Ambiente CTe
    /// </summary>
    public class AmbientesCTe
    {
        /// <summary>
        /// The stored values hold accented text; NFe and NFSe use the same strings.
        /// </summary>
        public const string Producao = "Produção";
        public const string Homologacao = "Homologação";

        /// <summary>
        /// Returns a new list, with Producao first.
        /// </summary>
        public static List<string> Ambientes { get { return new List<string>() { Producao, Homologacao }; } }
    }
}
