namespace Constants.VO
{
    /// <summary>Modalidade de determinação da base de cálculo do ICMS ST (modBCST).</summary>
    public class ModalidadeBcIcmsStVO
    {
        public static readonly ModalidadeBcIcmsStVO MargemValorAgregado = new ModalidadeBcIcmsStVO(4);

        public int Codigo { get; }

        private ModalidadeBcIcmsStVO(int codigo)
        {
            Codigo = codigo;
        }
    }
}
