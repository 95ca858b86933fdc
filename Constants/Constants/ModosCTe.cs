using System.Collections.Generic;

namespace Constants.Constants
{
    /// <summary>
    /// Classe de constantes para modos de CTe
    /// </summary>
    public class ModosCTe
    {
        /// <summary>
        /// Contingencia carries an accent in its stored value.
        /// </summary>
        public const string Normal = "Normal";
        public const string Contingencia = "Contingência";

        /// <summary>
        /// Returns a fresh list on each access.
        /// </summary>
        public static List<string> Modos { get { return new List<string>() { Normal, Contingencia }; } }
    }
}
