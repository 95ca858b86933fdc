using Domain.Financeiro;

namespace Domain.ContabilidadeGerencial
{
    public class MunicipioBO : BasicBO
    {
        public string Nome { get; set; }

        /// <summary>Código IBGE de 7 dígitos; os 2 primeiros são os do estado.</summary>
        public string CodigoIBGE { get; set; }
        public UnidadeDaFederacaoBO Estado { get; set; }
    }
}
