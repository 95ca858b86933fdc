/*
 * The four NF-e purposes, each a single instance holding its integer code.
 */
namespace Constants.VO
{
    /// <summary>Finalidade de emissão da NF-e (finNFe).</summary>
    public class FinalidadeDeNFeVO
    {
        public static readonly FinalidadeDeNFeVO Normal = new FinalidadeDeNFeVO(1);
        public static readonly FinalidadeDeNFeVO Complementar = new FinalidadeDeNFeVO(2);
        public static readonly FinalidadeDeNFeVO Ajuste = new FinalidadeDeNFeVO(3);
        public static readonly FinalidadeDeNFeVO Devolucao = new FinalidadeDeNFeVO(4);

        public int Codigo { get; }

        /// <summary>
        /// Private, so only the four static fields exist.
        /// </summary>
        private FinalidadeDeNFeVO(int codigo)
        {
            Codigo = codigo;
        }
    }
}
