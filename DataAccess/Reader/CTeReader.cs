/*
 * Reads CT-e records either as a light anonymous summary through Resumo, which CTesReader shares,
 * or as a full CTeDTO. The full form serializes the stored object to JSON and reads it back as the
 * DTO, so fields match by name. The sender and recipient are then filled the same way from the
 * client/supplier table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Vendas;
using Newtonsoft.Json;

namespace DataAccess.Reader
{
    /// <summary>Um CT-e, ou os CT-es de uma lista de ids.</summary>
    public class CTeReader
    {
        private static List<T> Tabela<T>() => WorkingUnit.GetDb().Banco.Tabela<T>();

        public List<object> ListaCTes(IEnumerable<int> ids)
        {
            // Ids not found are skipped, and the result follows the table order, not the order of
            // the ids passed in.
            return Tabela<CTeBO>().Where(c => ids.Contains(c.Id)).Select(Resumo).ToList();
        }

        /// <summary>O CT-e como o cliente o salva, com remetente e destinatário; nulo quando não existe.</summary>
        public CTeDTO ConsultaCTe(int id)
        {
            var cte = Tabela<CTeBO>().FirstOrDefault(c => c.Id == id);
            if (cte == null)
                return null;
            var dto = JsonConvert.DeserializeObject<CTeDTO>(JsonConvert.SerializeObject(cte));
            CTeDTO.ParticipanteDTO participante(int idParticipante)
            {
                var c = Tabela<ClienteFornecedorBO>().FirstOrDefault(p => p.Id == idParticipante);
                return c == null ? null : JsonConvert.DeserializeObject<CTeDTO.ParticipanteDTO>(JsonConvert.SerializeObject(c));
            }
            dto.Remetente = participante(cte.IdRemetente);
            dto.Destinatario = participante(cte.IdDestinatario);
            return dto;
        }

        internal static object Resumo(CTeBO c)
        {
            // Each summary scans the client/supplier table twice, once per party. An unknown party
            // gives a null name.
            string nome(int id) => Tabela<ClienteFornecedorBO>().FirstOrDefault(p => p.Id == id)?.Nome;
            return new { c.Id, c.IdInscricaoEstadual, c.Identificacao.NumeroDoCTe, c.Identificacao.Serie, c.Identificacao.DataDeEmissao, c.IdRemetente, NomeDoRemetente = nome(c.IdRemetente), c.IdDestinatario, NomeDoDestinatario = nome(c.IdDestinatario), c.ValorDaPrestacao, c.Situacao, c.ChaveDeAcesso };
        }
    }
}
