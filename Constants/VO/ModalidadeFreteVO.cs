/*
 * Freight mode codes; the EFD export uses the single value here for notes without a freight mode.
 */
namespace Constants.VO
{
    /// <summary>Modalidade do frete (modFrete).</summary>
    public class ModalidadeFreteVO
    {
        public static readonly ModalidadeFreteVO SemOcorrenciaDeTransporte = new ModalidadeFreteVO(9);

        public int Codigo { get; }

        private ModalidadeFreteVO(int codigo)
        {
            Codigo = codigo;
        }
    }
}
