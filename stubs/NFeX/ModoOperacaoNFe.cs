// Stand-in for the NF-e component (COM, not available here): its operation modes (normal and contingency servers).
namespace NFeX
{
    public enum ModoOperacaoNFe
    {
        moNormal = 0,
        moSVCAN = 1,
        moSVCRS = 2
    }
}
