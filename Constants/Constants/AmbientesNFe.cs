using System.Collections.Generic;

namespace Constants.Constants
{
    /// <summary>
    /// Classe de constantes para o Ambiente NFe
    /// </summary>
    public class AmbientesNFe
    {
        /// <summary>
        /// The strings are the same as those in AmbientesCTe and AmbientesNFSe.
        /// </summary>
        public const string Producao = "Produção";
        public const string Homologacao = "Homologação";

        /// <summary>
        /// A new list is built on every read.
        /// </summary>
        public static List<string> Ambientes { get { return new List<string>() { Producao, Homologacao }; } }
    }
}
