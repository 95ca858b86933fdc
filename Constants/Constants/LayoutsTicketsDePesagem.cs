using System.Collections.Generic;

namespace Constants.Constants
{
    /// <summary>
    /// Classe de constantes para layouts de tickets de pesagem
    /// </summary>
    public class LayoutsTicketsDePesagem
    {
        /// <summary>
        /// The layout code is also the text shown, such as "79mm".
        /// </summary>
        public const string LayoutA4 = "A4";
        public const string Layout79mm = "79mm";

        /// <summary>
        /// Returns a new list on each access.
        /// </summary>
        public static List<string> Layouts { get { return new List<string>() { LayoutA4, Layout79mm }; } }
    }
}
