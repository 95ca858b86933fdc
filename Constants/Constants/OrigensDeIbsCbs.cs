/*
 * Display strings naming the three sources an IBS/CBS record can come from.
 */
namespace Constants.Constants
{
    public class OrigensDeIbsCbs
    {
        public const string CTe = "CTe";
        public const string ItemDeNFe = "Item de NFe";
        public const string NFSe = "NFSe";
    }
}
