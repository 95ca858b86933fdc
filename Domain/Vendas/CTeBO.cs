/*
 * Atualiza copies the DTO and keeps the tomador's receivables in step with the duplicatas. Each
 * parcel reuses the account linked to the previous parcel with the same number, new parcels get
 * new forecast accounts, and accounts of dropped parcels are deleted. The saved account ids are
 * then written back onto the duplicatas. Contabiliza turns the prestação value into one two-sided
 * ledger entry, and the Registra methods record each SEFAZ answer in Situacao and the returned
 * fields. Repositorio must be set before Atualiza, Contabiliza or InscricaoEstadual is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Constants.Constants;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Financeiro;
using Newtonsoft.Json;

namespace Domain.Vendas
{
    /// <summary>
    /// Conhecimento de transporte eletrônico (CT-e) de um frete de venda: remetente, destinatário, carga,
    /// documentos transportados e cobrança (as duplicatas viram contas a receber do tomador). O cliente transmite
    /// à SEFAZ; aqui se guardam o número, a situação e o que a SEFAZ devolveu.
    /// </summary>
    public class CTeBO : BasicBO
    {
        /// <summary>
        /// Tags the receivables created here and the ledger entry; Contabiliza finds an earlier
        /// entry by this origin plus Id.
        /// </summary>
        public const string Origem = "CTe";

        public int IdInscricaoEstadual { get; set; }
        public IdentificacaoBO Identificacao { get; set; } = new IdentificacaoBO();
        public int IdRemetente { get; set; }
        public int IdDestinatario { get; set; }
        /// <summary>"Remetente" ou "Destinatario": quem paga o frete.</summary>
        public string Tomador { get; set; }
        public int? IdNaturezaDeOperacao { get; set; }
        public decimal ValorDaPrestacao { get; set; }
        public CargaBO Carga { get; set; }
        public DocumentosBO Documentos { get; set; }
        public CobrancaBO Cobranca { get; set; }
        /// <summary>Uma das SituacoesCTe; null antes da transmissão.</summary>
        public string Situacao { get; set; }
        public string ChaveDeAcesso { get; set; }
        public string NumeroProtocolo { get; set; }
        public string ArquivoXml { get; set; }

        /// <summary>
        /// Looked up on every read and kept out of the JSON, like the other derived members below.
        /// </summary>
        [JsonIgnore] public InscricaoEstadualBO InscricaoEstadual => Repositorio.InscricoesEstaduais.Consulta(IdInscricaoEstadual);
        [JsonIgnore] public bool IsAmbienteProducao => Identificacao?.Ambiente == AmbientesCTe.Producao;
        [JsonIgnore] public bool IsAutorizado => Situacao == SituacoesCTe.Autorizado;
        [JsonIgnore] public bool IsEncerrado => Situacao == SituacoesCTe.Encerrado;
        [JsonIgnore] public bool IsCancelado => Situacao == SituacoesCTe.Cancelado;
        /// <summary>
        /// Any value other than exactly "Remetente", null included, resolves to the destinatário.
        /// </summary>
        [JsonIgnore] public int IdTomador => Tomador == "Remetente" ? IdRemetente : IdDestinatario;

        /// <summary>Copia o CT-e recebido e cria ou atualiza as contas a receber das duplicatas (e exclui as que saíram).</summary>
        public void Atualiza(CTeDTO dto)
        {
            // A JSON round trip copies the DTO group into the BO type by matching property names;
            // a null group yields a default identification.
            Identificacao = JsonConvert.DeserializeObject<IdentificacaoBO>(JsonConvert.SerializeObject(dto.Identificacao ?? new CTeDTO.IdentificacaoDTO()));
            IdInscricaoEstadual = dto.IdInscricaoEstadual;
            // Remetente and Destinatario must be present in the DTO; only their ids are kept.
            IdRemetente = dto.Remetente.Id;
            IdDestinatario = dto.Destinatario.Id;
            Tomador = dto.Tomador;
            IdNaturezaDeOperacao = dto.IdNaturezaDeOperacao;
            ValorDaPrestacao = dto.ValorDaPrestacao;
            Carga = JsonConvert.DeserializeObject<CargaBO>(JsonConvert.SerializeObject(dto.Carga ?? new CTeDTO.CargaDTO()));
            Documentos = new DocumentosBO { ChavesDeNFe = dto.Documentos?.ChavesDeNFe ?? new List<string>() };

            // Read before Cobranca is replaced at the end, since these old parcels decide which
            // accounts are reused or deleted.
            var anteriores = Cobranca?.Duplicatas ?? new List<DuplicataBO>();
            var duplicatas = new List<DuplicataBO>();
            var contas = new List<ContaAReceberBO>();
            foreach (var d in dto.Cobranca?.Duplicatas ?? new List<CTeDTO.DuplicataDTO>())
            {
                var anterior = anteriores.FirstOrDefault(a => a.NumeroDaParcela == d.NumeroDaParcela);
                // A parcel with no earlier match, or whose account is no longer found, gets a new
                // account of type Previsao tagged with Origem.
                var conta = (anterior == null ? null : Repositorio.ContasAReceber.Consulta(anterior.IdContaAReceber)) ?? new ContaAReceberBO { Tipo = "Previsao", Origem = Origem };
                // Set on reused accounts too, so switching Tomador moves every parcel to the new
                // payer.
                conta.IdCliente = IdTomador;
                conta.DataDeVencimento = d.DataDeVencimento;
                conta.ValorPrincipal = d.Valor;
                // Example: CT-e number 123 and parcel "2" give "CT-e 123 parcela 2".
                conta.Descricao = "CT-e " + Identificacao.NumeroDoCTe + " parcela " + d.NumeroDaParcela;
                contas.Add(conta);
                duplicatas.Add(new DuplicataBO { NumeroDaParcela = d.NumeroDaParcela, DataDeVencimento = d.DataDeVencimento, Valor = d.Valor });
            }
            // Old parcels whose number is absent from the new list lose their account. With old
            // parcels 1, 2, 3 and new parcels 1, 2, the account of parcel 3 is deleted before the
            // rest are saved.
            Repositorio.ContasAReceber.Exclui(anteriores.Where(a => duplicatas.All(d => d.NumeroDaParcela != a.NumeroDaParcela)).Select(a => a.IdContaAReceber).ToList());
            Repositorio.ContasAReceber.Salva(contas);
            // contas and duplicatas were filled in the same loop, so index i pairs each parcel
            // with its own account and takes the Id that account holds after Salva.
            for (var i = 0; i < duplicatas.Count; i++)
                duplicatas[i].IdContaAReceber = contas[i].Id;
            Cobranca = new CobrancaBO
            {
                Duplicatas = duplicatas,
                Fatura = new FaturaBO { Numero = dto.Cobranca?.Fatura?.Numero ?? Identificacao.NumeroDoCTe, ValorOriginal = duplicatas.Sum(d => d.Valor), ValorLiquido = duplicatas.Sum(d => d.Valor) }
            };
        }

        /// <summary>
        /// O lançamento do frete: tomador (débito da natureza) contra a receita (crédito) pelo valor da prestação.
        /// Um CT-e tem um lançamento só: a alteração refaz as partidas do que já existe.
        /// </summary>
        public LancamentoContabilBO Contabiliza()
        {
            var natureza = IdNaturezaDeOperacao == null ? null : Repositorio.NaturezasDeOperacoes.Consulta(IdNaturezaDeOperacao.Value);
            // A null IdNaturezaDeOperacao and an unknown one fail the same way.
            if (natureza == null)
                throw new InvalidOperationException("Natureza de operação do CT-e não encontrada!");
            var lancamento = Repositorio.LancamentosContabeis.Consulta(Origem, Id) ?? new LancamentoContabilBO { Origem = Origem, IdOrigem = Id };
            lancamento.Repositorio = Repositorio;
            lancamento.DataReferencia = Identificacao.DataDeEmissao;
            lancamento.Historico = "CT-e " + Identificacao.NumeroDoCTe;
            // Replacing the list instead of adding to it keeps exactly one balanced pair per call,
            // both sides equal to ValorDaPrestacao.
            lancamento.Partidas = new List<LancamentoContabilBO.Partida>
            {
                new LancamentoContabilBO.Partida { IdContaContabil = natureza.IdContaContabilDeDebito ?? 0, ValorDebito = ValorDaPrestacao },
                new LancamentoContabilBO.Partida { IdContaContabil = natureza.IdContaContabilDeCredito ?? 0, ValorCredito = ValorDaPrestacao }
            };
            // Checked before returning, so a failure leaves the caller with no entry to save.
            lancamento.Valida();
            return lancamento;
        }

        /// <summary>
        /// Only the key is stored here; protocol and XML arrive with the authorization.
        /// </summary>
        public void RegistraTransmissao(string chaveDeAcesso)
        {
            Situacao = SituacoesCTe.Transmitido;
            ChaveDeAcesso = chaveDeAcesso;
        }

        /// <summary>
        /// Stores the returned XML with the key; NumeroProtocolo is left as it was.
        /// </summary>
        public void RegistraRejeicao(string chaveDeAcesso, string arquivoXml)
        {
            Situacao = SituacoesCTe.Rejeitado;
            ChaveDeAcesso = chaveDeAcesso;
            ArquivoXml = arquivoXml;
        }

        public void RegistraAutorizacaoDeUso(string numeroProtocolo, string chaveDeAcesso, string arquivoXml)
        {
            Situacao = SituacoesCTe.Autorizado;
            NumeroProtocolo = numeroProtocolo;
            ChaveDeAcesso = chaveDeAcesso;
            ArquivoXml = arquivoXml;
        }

        /// <summary>
        /// Cancelamento and encerramento change only Situacao and do not check the current one.
        /// </summary>
        public void RegistraCancelamento()
        {
            Situacao = SituacoesCTe.Cancelado;
        }

        public void RegistraEncerramento()
        {
            Situacao = SituacoesCTe.Encerrado;
        }

        public class IdentificacaoBO
        {
            public string NumeroDoCTe { get; set; }
            public string Serie { get; set; }
            public DateTime DataDeEmissao { get; set; }
            public int? Cfop { get; set; }
            /// <summary>Um dos AmbientesCTe.</summary>
            public string Ambiente { get; set; }
            public string UFDeInicio { get; set; }
            public string UFDeFim { get; set; }
        }

        public class CargaBO
        {
            public string ProdutoPredominante { get; set; }
            public decimal ValorDaCarga { get; set; }
            public decimal Quantidade { get; set; }
            public string Unidade { get; set; }
        }

        public class DocumentosBO
        {
            public List<string> ChavesDeNFe { get; set; } = new List<string>();
        }

        public class CobrancaBO
        {
            public FaturaBO Fatura { get; set; }
            public List<DuplicataBO> Duplicatas { get; set; }
        }

        public class FaturaBO
        {
            public string Numero { get; set; }
            public decimal ValorOriginal { get; set; }
            public decimal ValorLiquido { get; set; }
        }

        public class DuplicataBO
        {
            public string NumeroDaParcela { get; set; }
            public DateTime DataDeVencimento { get; set; }
            public decimal Valor { get; set; }
            /// <summary>
            /// Filled after the account is saved in Atualiza; the next Atualiza uses it to reuse or
            /// delete that account.
            /// </summary>
            public int IdContaAReceber { get; set; }
        }
    }
}
