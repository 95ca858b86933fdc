using System.Collections.Generic;

namespace DataTransfer.Command
{
    /// <summary>Os lançamentos do IRPF a vincular ao imóvel rural.</summary>
    public class VinculacaoDeImovelRuralCommand
    {
        public List<int> IdsLancamentos { get; set; } = new List<int>();
        public int IdImovelRural { get; set; }
    }
}
