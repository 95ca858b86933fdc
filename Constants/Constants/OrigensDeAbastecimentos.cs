/*
 * Two source name strings, with no list that exposes them together.
 */
namespace Constants.Constants
{
    public class OrigensDeAbastecimentos
    {
        public const string Nuntec = "Nuntec";
        public const string TortaRix = "TortaRix";
    }
}
