/*
 * Holds one process origin value, ItemDeEstoque, with no list.
 */
namespace Constants.Constants
{
    public class OrigensDeProcessos
    {
        public const string ItemDeEstoque = "ItemDeEstoque";
    }
}
