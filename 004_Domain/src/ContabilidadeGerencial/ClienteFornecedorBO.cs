using DataTransfer.DTO;
using Newtonsoft.Json;

namespace Domain.ContabilidadeGerencial
{
    /// <summary>
    /// Cliente ou fornecedor: documentos, endereço e contatos usados nas notas fiscais e conhecimentos de transporte.
    /// </summary>
    public class ClienteFornecedorBO : BasicBO
    {
        public string Nome { get; set; }
        public bool Juridica { get; set; }
        public string Cnpj { get; set; }
        public string Cpf { get; set; }
        public string InscricaoEstadual { get; set; }
        public string InscricaoMunicipal { get; set; }
        public bool IsEstrangeiro { get; set; }
        public bool IsIsentoDeInscricaoEstadual { get; set; }
        public bool IsNaoContribuinteInscricaoEstadual { get; set; }
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Cep { get; set; }
        public int IdMunicipio { get; set; }
        public int? IdPais { get; set; }
        public string Telefone { get; set; }
        public string EmailNFe { get; set; }

        [JsonIgnore]
        public bool IsPossuiInscricaoEstadual
        {
            get { return !string.IsNullOrWhiteSpace(InscricaoEstadual) && !IsIsentoDeInscricaoEstadual; }
        }

        [JsonIgnore]
        public MunicipioBO Municipio
        {
            get { return Repositorio.Municipios.Consulta(IdMunicipio); }
        }

        [JsonIgnore]
        public PaisBO Pais
        {
            get { return IdPais == null ? null : Repositorio.Paises.Consulta(IdPais.Value); }
        }

        /// <summary>Copia nome, documentos e endereço do remetente ou destinatário de um CT-e.</summary>
        public void Atualiza(CTeDTO.ParticipanteDTO dto)
        {
            Nome = dto.Nome;
            Cnpj = string.IsNullOrWhiteSpace(dto.Cnpj) ? null : dto.Cnpj;
            Cpf = string.IsNullOrWhiteSpace(dto.Cpf) ? null : dto.Cpf;
            Juridica = Cnpj != null;
            InscricaoEstadual = dto.InscricaoEstadual;
            Logradouro = dto.Logradouro;
            Numero = dto.Numero;
            Complemento = dto.Complemento;
            Bairro = dto.Bairro;
            Cep = dto.Cep;
            IdMunicipio = dto.IdMunicipio;
            IdPais = dto.IdPais ?? IdPais;
            Telefone = dto.Telefone;
            EmailNFe = dto.Email;
        }
    }
}
