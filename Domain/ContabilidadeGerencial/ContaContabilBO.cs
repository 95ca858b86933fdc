/*
 * Chart-of-accounts entry; new instances start active. CodigoReduzido is a separate integer key
 * kept alongside the hierarchical classification.
 */
namespace Domain.ContabilidadeGerencial
{
    /// <summary>Conta do plano de contas.</summary>
    public class ContaContabilBO : BasicBO
    {
        /// <summary>Classificação hierárquica (1.1.01.001...).</summary>
        public string Classificacao { get; set; }
        public string Nome { get; set; }
        public int CodigoReduzido { get; set; }
        public bool Ativa { get; set; } = true;
        public bool ExigeCentroDeCustos { get; set; }
        public bool ExigeUnidadeDeNegocios { get; set; }
    }
}
