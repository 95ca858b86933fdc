using Newtonsoft.Json;

namespace Domain.ContabilidadeGerencial
{
    /// <summary>Endereço de um estabelecimento.</summary>
    public class EnderecoBO : BasicBO
    {
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Bairro { get; set; }
        public string Cep { get; set; }
        public int IdMunicipio { get; set; }

        [JsonIgnore]
        public MunicipioBO Municipio
        {
            get { return Repositorio.Municipios.Consulta(IdMunicipio); }
        }
    }
}
