using System;
using Constants.Constants;

namespace Domain.ContabilidadeGerencial
{
    /// <summary>Inscrição estadual de uma empresa: o estabelecimento que emite e recebe notas.</summary>
    public class InscricaoEstadualBO : BasicBO
    {
        public int IdEmpresa { get; set; }
        public string Numero { get; set; }
        public bool Ativa { get; set; } = true;
        public EnderecoBO Endereco { get; set; }

        public bool IsEmissaoDeNFeHabilitada { get; set; }

        /// <summary>Um dos AmbientesNFe.</summary>
        public string AmbienteNFe { get; set; }
        public bool IsAmbienteNFeProducao => AmbienteNFe == AmbientesNFe.Producao;
        public bool IsAmbienteNFeHomologacao => AmbienteNFe == AmbientesNFe.Homologacao;

        /// <summary>"Normal" ou o modo de contingência.</summary>
        public string ModoNFe { get; set; }
        public DateTime? DataEHoraContingencia { get; set; }

        public bool IsNumeracaoAutomatica { get; set; }
        public bool IsNumeracaoAutomaticaCTe { get; set; }
        public bool IsNumeracaoAutomaticaMDFe { get; set; }
    }
}
