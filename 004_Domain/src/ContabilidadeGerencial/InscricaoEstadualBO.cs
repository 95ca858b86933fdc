using System;
using Constants.Constants;
using Newtonsoft.Json;

namespace Domain.ContabilidadeGerencial
{
    /// <summary>
    /// Inscrição estadual de uma empresa: o estabelecimento emitente, com o seu endereço, o ambiente e o modo
    /// da NF-e e a numeração automática de NF-e, MDF-e e CT-e.
    /// </summary>
    public class InscricaoEstadualBO : BasicBO
    {
        private EnderecoBO endereco;

        public int IdEmpresa { get; set; }
        public string Numero { get; set; }
        public bool Ativa { get; set; }
        public string AmbienteNFe { get; set; }
        public string ModoNFe { get; set; }
        public DateTime? DataEHoraContingencia { get; set; }
        public bool IsEmissaoDeNFeHabilitada { get; set; }
        public bool IsNumeracaoAutomatica { get; set; }
        public bool IsNumeracaoAutomaticaMDFe { get; set; }
        public bool IsNumeracaoAutomaticaCTe { get; set; }

        public EnderecoBO Endereco
        {
            get
            {
                if (endereco != null)
                    endereco.Repositorio = Repositorio;
                return endereco;
            }
            set { endereco = value; }
        }

        [JsonIgnore]
        public bool IsAmbienteNFeProducao
        {
            get { return AmbienteNFe == AmbientesNFe.Producao; }
        }

        [JsonIgnore]
        public bool IsAmbienteNFeHomologacao
        {
            get { return AmbienteNFe == AmbientesNFe.Homologacao; }
        }
    }
}
