namespace Constants.VO
{
    /// <summary>Tipo da nota fiscal (tpNF): 0 entrada, 1 saída.</summary>
    public class TipoDeNotaFiscalVO
    {
        /// <summary>
        /// Entry is 0 and exit is 1; both are single instances.
        /// </summary>
        public static readonly TipoDeNotaFiscalVO Entrada = new TipoDeNotaFiscalVO(0);
        public static readonly TipoDeNotaFiscalVO Saida = new TipoDeNotaFiscalVO(1);

        public int Id { get; }

        private TipoDeNotaFiscalVO(int id)
        {
            Id = id;
        }
    }
}
