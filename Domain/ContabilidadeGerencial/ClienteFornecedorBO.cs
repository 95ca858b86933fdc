/*
 * Holds a client, supplier or carrier record. Atualiza refreshes it from a CT-e participant and
 * changes only the identity, document, address and contact fields. Flags such as IsCliente,
 * IsFornecedor, Ativo and the state-registration exemptions keep their values.
 */
using DataTransfer.DTO;

namespace Domain.ContabilidadeGerencial
{
    /// <summary>Cadastro único de clientes, fornecedores e transportadoras.</summary>
    public class ClienteFornecedorBO : BasicBO
    {
        public string Nome { get; set; }
        public string NomeFantasia { get; set; }
        public bool Juridica { get; set; }
        public bool IsEstrangeiro { get; set; }

        /// <summary>CNPJ formatado (00.000.000/0000-00).</summary>
        public string Cnpj { get; set; }

        /// <summary>CPF formatado (000.000.000-00).</summary>
        public string Cpf { get; set; }

        /// <summary>
        /// Chooses the document by the Juridica flag, not by which field is filled. After Atualiza
        /// with both CNPJ and CPF present, it returns the CNPJ.
        /// </summary>
        public string CnpjCpf => Juridica ? Cnpj : Cpf;

        public bool IsCliente { get; set; }
        public bool IsFornecedor { get; set; }
        public bool Ativo { get; set; } = true;

        public string InscricaoEstadual { get; set; }
        public string InscricaoMunicipal { get; set; }
        public bool IsPossuiInscricaoEstadual { get; set; }
        public bool IsIsentoDeInscricaoEstadual { get; set; }
        public bool IsNaoContribuinteInscricaoEstadual { get; set; }

        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Cep { get; set; }
        public int IdMunicipio { get; set; }
        public MunicipioBO Municipio { get; set; }
        public PaisBO Pais { get; set; }
        public string Telefone { get; set; }
        public string EmailNFe { get; set; }

        /// <summary>Copia nome, documentos e endereço do remetente ou destinatário de um CT-e.</summary>
        public void Atualiza(CTeDTO.ParticipanteDTO dto)
        {
            Nome = dto.Nome;
            // Blank or whitespace documents become null, so the Juridica flag computed next
            // depends only on a real CNPJ being present. That flag must be computed after this
            // normalization.
            Cnpj = string.IsNullOrWhiteSpace(dto.Cnpj) ? null : dto.Cnpj;
            Cpf = string.IsNullOrWhiteSpace(dto.Cpf) ? null : dto.Cpf;
            Juridica = Cnpj != null;
            InscricaoEstadual = dto.InscricaoEstadual;
            // Only the flag for having a registration is derived here, from a non-blank value. The
            // registration text itself is copied as sent.
            IsPossuiInscricaoEstadual = !string.IsNullOrWhiteSpace(dto.InscricaoEstadual);
            Logradouro = dto.Logradouro;
            Numero = dto.Numero;
            Complemento = dto.Complemento;
            Bairro = dto.Bairro;
            Cep = dto.Cep;
            // A missing municipality keeps the current one. IdMunicipio then follows the resulting
            // Municipio, and keeps its old value when both are null.
            Municipio = dto.Municipio?.ToObject<MunicipioBO>() ?? Municipio;
            IdMunicipio = Municipio?.Id ?? IdMunicipio;
            Telefone = dto.Telefone;
            EmailNFe = dto.Email;
        }
    }
}
