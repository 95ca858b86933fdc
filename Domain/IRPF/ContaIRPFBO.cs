using System.Collections.Generic;

namespace Domain.IRPF
{
    /// <summary>
    /// Conta do livro do IRPF (receita ou despesa da atividade rural) e as contas contábeis que a alimentam.
    /// </summary>
    public class ContaIRPFBO : BasicBO
    {
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public bool IsReceita { get; set; }
        public List<int> IdsContasContabeis { get; set; } = new List<int>();
    }
}
