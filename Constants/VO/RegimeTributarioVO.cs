/*
 * The issuer's tax regime codes as single instances, where code 0 marks a regime not yet set.
 */
namespace Constants.VO
{
    /// <summary>Regime tributário do emitente (CRT da NF-e); 0 = não definido.</summary>
    public class RegimeTributarioVO
    {
        public static readonly RegimeTributarioVO NaoDefinido = new RegimeTributarioVO(0);
        public static readonly RegimeTributarioVO SimplesNacional = new RegimeTributarioVO(1);
        public static readonly RegimeTributarioVO SimplesNacionalComExcecao = new RegimeTributarioVO(2);
        public static readonly RegimeTributarioVO RegimeNormal = new RegimeTributarioVO(3);

        public int Codigo { get; }

        /// <summary>
        /// Private, so only the four static fields exist.
        /// </summary>
        private RegimeTributarioVO(int codigo)
        {
            Codigo = codigo;
        }
    }
}
