using System.Collections.Generic;

namespace Constants.Constants
{
    /// <summary>
    /// Classe de constantes para tipos de schema de DFe
    /// Inicialmente, criada para suportar a consulta de notas fiscais de entrada
    /// Mas pode servir em outras atividades onde é necessário manipular documentos fiscais
    /// </summary>
    public class TipoDeSchemaDeDFe
    {
        /// <summary>
        /// These values are matched against DFe schema names, which are case-sensitive, so the
        /// lowercase first letter must stay as is.
        /// </summary>
        public const string resNFe = "resNFe";
        public const string procNFe = "procNFe";
        public const string procEventoNFe = "procEventoNFe";
        public const string resEvento = "resEvento";

        /// <summary>
        /// Built anew on every read, in the order resNFe, procNFe, procEventoNFe, resEvento.
        /// </summary>
        public static List<string> Tipos { get { return new List<string>() { resNFe, procNFe, procEventoNFe, resEvento }; } }
    }
}
