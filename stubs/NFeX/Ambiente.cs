// Stand-in for the NF-e component (COM, not available here): its environment enumeration.
namespace NFeX
{
    public enum Ambiente
    {
        akProducao = 1,
        akHomologacao = 2
    }
}
