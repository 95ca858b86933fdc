using Domain.Financeiro;
using Newtonsoft.Json;

namespace Domain.ContabilidadeGerencial
{
    /// <summary>Município, com o código do IBGE (os dois primeiros dígitos são os do estado).</summary>
    public class MunicipioBO : BasicBO
    {
        public string Nome { get; set; }
        public string CodigoIBGE { get; set; }
        public int IdEstado { get; set; }

        [JsonIgnore]
        public UnidadeDaFederacaoBO Estado
        {
            get { return Repositorio.UnidadesDaFederacao.Consulta(IdEstado); }
        }
    }
}
