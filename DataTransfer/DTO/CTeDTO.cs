/*
 * Shapes a CTe for transfer: an identification block, sender and recipient participants, cargo,
 * referenced NFe keys, billing with duplicatas, and status and access key. Only Identificacao and
 * the Duplicatas list of a CobrancaDTO are created up front; Remetente, Destinatario, Carga,
 * Documentos and Cobranca start null, so readers must check them before use.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace DataTransfer.DTO
{
    public class CTeDTO
    {
        public int Id { get; set; }
        public int IdInscricaoEstadual { get; set; }
        public IdentificacaoDTO Identificacao { get; set; } = new IdentificacaoDTO();
        public ParticipanteDTO Remetente { get; set; }
        public ParticipanteDTO Destinatario { get; set; }
        /// <summary>"Remetente" ou "Destinatario".</summary>
        public string Tomador { get; set; }
        public int? IdNaturezaDeOperacao { get; set; }
        public decimal ValorDaPrestacao { get; set; }
        public CargaDTO Carga { get; set; }
        public DocumentosDTO Documentos { get; set; }
        public CobrancaDTO Cobranca { get; set; }
        public string Situacao { get; set; }
        public string ChaveDeAcesso { get; set; }

        public class IdentificacaoDTO
        {
            public string NumeroDoCTe { get; set; }
            public string Serie { get; set; }
            public DateTime DataDeEmissao { get; set; }
            /// <summary>
            /// Nullable, so an absent Cfop is kept apart from a value of zero.
            /// </summary>
            public int? Cfop { get; set; }
            public string Ambiente { get; set; }
            public string UFDeInicio { get; set; }
            public string UFDeFim { get; set; }
        }

        public class ParticipanteDTO
        {
            public int Id { get; set; }
            public string Nome { get; set; }
            /// <summary>
            /// Cnpj and Cpf are separate strings; nothing here makes either one required or the two
            /// mutually exclusive.
            /// </summary>
            public string Cnpj { get; set; }
            public string Cpf { get; set; }
            public string InscricaoEstadual { get; set; }
            public string Logradouro { get; set; }
            public string Numero { get; set; }
            public string Complemento { get; set; }
            public string Bairro { get; set; }
            public string Cep { get; set; }
            /// <summary>O município (Id, Nome, CodigoIBGE, Estado).</summary>
            public JObject Municipio { get; set; }
            public string Telefone { get; set; }
            public string Email { get; set; }
        }

        public class CargaDTO
        {
            public string ProdutoPredominante { get; set; }
            public decimal ValorDaCarga { get; set; }
            public decimal Quantidade { get; set; }
            public string Unidade { get; set; }
        }

        public class DocumentosDTO
        {
            /// <summary>
            /// Starts null, unlike Duplicatas, so an absent key list and an empty one stay
            /// distinct.
            /// </summary>
            public List<string> ChavesDeNFe { get; set; }
        }

        public class CobrancaDTO
        {
            public FaturaDTO Fatura { get; set; }
            public List<DuplicataDTO> Duplicatas { get; set; } = new List<DuplicataDTO>();
        }

        public class FaturaDTO
        {
            public string Numero { get; set; }
        }

        public class DuplicataDTO
        {
            public string NumeroDaParcela { get; set; }
            public DateTime DataDeVencimento { get; set; }
            public decimal Valor { get; set; }
            /// <summary>
            /// Links each duplicata to a receivable record through IdContaAReceber.
            /// </summary>
            public int IdContaAReceber { get; set; }
        }
    }
}
