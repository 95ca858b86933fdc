/*
 * Atualiza copies only the editable manifest fields from the DTO, so the situation and the SEFAZ
 * fields survive an edit. The Registra methods are what move Situacao and store the returned data.
 * CTes and InscricaoEstadual query Repositorio on every read, so it must be set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Constants.Constants;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Newtonsoft.Json;

namespace Domain.Vendas
{
    /// <summary>
    /// Manifesto eletrônico de documentos fiscais (MDF-e) de uma inscrição estadual, com os CT-es que leva e
    /// os condutores. O cliente transmite à SEFAZ; aqui se guardam o número, a situação e o que a SEFAZ devolveu.
    /// </summary>
    public class MDFeBO : BasicBO
    {
        public int IdInscricaoEstadual { get; set; }
        public string NumeroDoManifesto { get; set; }
        public string Serie { get; set; }
        public DateTime DataDeEmissao { get; set; }
        /// <summary>Um dos AmbientesCTe.</summary>
        public string Ambiente { get; set; }
        public string UFDeInicio { get; set; }
        public string UFDeFim { get; set; }
        public string PlacaDoVeiculo { get; set; }
        /// <summary>Uma das SituacoesMDFe; null antes da transmissão.</summary>
        public string Situacao { get; set; }
        /// <summary>
        /// Set only by RegistraTransmissao; a later rejection or authorization leaves it as it was.
        /// </summary>
        public string NumeroReciboSefaz { get; set; }
        public string ChaveDeAcesso { get; set; }
        public string NumeroProtocolo { get; set; }
        public string ArquivoXml { get; set; }
        /// <summary>
        /// Ids only; CTes below loads the documents.
        /// </summary>
        public List<int> IdsCTes { get; set; } = new List<int>();
        public List<int> IdsCondutores { get; set; } = new List<int>();

        [JsonIgnore] public InscricaoEstadualBO InscricaoEstadual => Repositorio.InscricoesEstaduais.Consulta(IdInscricaoEstadual);
        [JsonIgnore] public List<CTeBO> CTes => Repositorio.CTes.ListaCTes(IdsCTes);
        /// <summary>
        /// Compared with the AmbientesCTe constants, the same set the CT-e uses.
        /// </summary>
        [JsonIgnore] public bool IsAmbienteProducao => Ambiente == AmbientesCTe.Producao;
        [JsonIgnore] public bool IsAutorizado => Situacao == SituacoesMDFe.Autorizado;
        [JsonIgnore] public bool IsEncerrado => Situacao == SituacoesMDFe.Encerrado;
        [JsonIgnore] public bool IsCancelado => Situacao == SituacoesMDFe.Cancelado;

        public void Atualiza(MDFeDTO dto)
        {
            IdInscricaoEstadual = dto.IdInscricaoEstadual;
            NumeroDoManifesto = dto.NumeroDoManifesto;
            Serie = dto.Serie;
            DataDeEmissao = dto.DataDeEmissao;
            Ambiente = dto.Ambiente;
            UFDeInicio = dto.UFDeInicio;
            UFDeFim = dto.UFDeFim;
            PlacaDoVeiculo = dto.PlacaDoVeiculo;
            // Null lists become empty and repeats are dropped in first-seen order, so [4, 4, 9] is
            // stored as [4, 9].
            IdsCTes = (dto.IdsCTes ?? new List<int>()).Distinct().ToList();
            IdsCondutores = (dto.IdsCondutores ?? new List<int>()).Distinct().ToList();
        }

        public void RegistraTransmissao(string numeroReciboSefaz)
        {
            Situacao = SituacoesMDFe.Transmitido;
            NumeroReciboSefaz = numeroReciboSefaz;
        }

        /// <summary>
        /// Changes only Situacao; nothing returned with the rejection is stored.
        /// </summary>
        public void RegistraRejeicao()
        {
            Situacao = SituacoesMDFe.Rejeitado;
        }

        public void RegistraAutorizacaoDeUso(DateTime dataDeEmissao, string chaveDeAcesso, string numeroProtocolo, string arquivoXml)
        {
            Situacao = SituacoesMDFe.Autorizado;
            // The emission date is replaced by the one given with the authorization.
            DataDeEmissao = dataDeEmissao;
            ChaveDeAcesso = chaveDeAcesso;
            NumeroProtocolo = numeroProtocolo;
            ArquivoXml = arquivoXml;
        }

        /// <summary>
        /// Cancelamento and encerramento change only Situacao and do not check the current one.
        /// </summary>
        public void RegistraCancelamento()
        {
            Situacao = SituacoesMDFe.Cancelado;
        }

        public void RegistraEncerramento()
        {
            Situacao = SituacoesMDFe.Encerrado;
        }

        public void RegistraAdicaoDeCondutor(int idCondutor)
        {
            // Adding an id already present does nothing, which keeps the list free of repeats, as
            // Atualiza does.
            if (!IdsCondutores.Contains(idCondutor))
                IdsCondutores.Add(idCondutor);
        }
    }
}
