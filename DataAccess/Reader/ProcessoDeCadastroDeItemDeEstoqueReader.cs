/*
 * Reads stock item registration processes. ConsultaProcesso returns one process with its original
 * data and every event, parsing each event's JSON data into an item DTO. Resumo and
 * NomesDosUsuarios are also used by the list reader, so summary fields match in both. User names
 * are loaded into one dictionary per call.
 */
using System.Collections.Generic;
using System.Linq;
using Constants.Constants;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Administracao;
using Domain.Estoques;
using Newtonsoft.Json;

namespace DataAccess.Reader
{
    public class ProcessoDeCadastroDeItemDeEstoqueReader
    {
        /// <summary>O processo com os dados originais e os eventos; nulo quando não existe.</summary>
        public ProcessoDeCadastroDeItemDeEstoqueDTO ConsultaProcesso(int id)
        {
            // Only processes whose origin is the stock item type are found; a matching id with
            // another origin gives null.
            var processo = WorkingUnit.GetDb().Banco.Tabela<ProcessoBO>().FirstOrDefault(p => p.Id == id && p.Origem == OrigensDeProcessos.ItemDeEstoque);
            if (processo == null)
                return null;
            // All user names are loaded once and looked up per event, and an unknown user gives a
            // null name.
            var nomes = NomesDosUsuarios();
            var dto = Resumo(processo, nomes);
            dto.DadosOriginais = Item(processo.DadosOriginais);
            // Events are returned in id order, each with its data parsed separately.
            dto.Eventos = processo.Eventos.OrderBy(e => e.Id).Select(e => new ProcessoDeCadastroDeItemDeEstoqueDTO.EventoDTO
            {
                Id = e.Id,
                DataEHora = e.DataEHora,
                IdUsuario = e.IdUsuario,
                NomeDoUsuario = nomes.TryGetValue(e.IdUsuario, out var nome) ? nome : null,
                Comentarios = e.Comentarios,
                Dados = Item(e.Dados)
            }).ToList();
            return dto;
        }

        /// <summary>
        /// Maps user id to name. ToDictionary throws if two users share an id.
        /// </summary>
        internal static Dictionary<int, string> NomesDosUsuarios()
        {
            return WorkingUnit.GetDb().Banco.Tabela<UsuarioBO>().ToDictionary(u => u.Id, u => u.Nome);
        }

        /// <summary>
        /// O resumo do processo: aberto pelo primeiro evento, com o nome do item da última proposta
        /// (ou do cadastro, quando nenhum evento tem dados).
        /// </summary>
        internal static ProcessoDeCadastroDeItemDeEstoqueDTO Resumo(ProcessoBO processo, Dictionary<int, string> nomes)
        {
            // Events are sorted by id, so the first event is the lowest id and the proposal comes
            // from the highest-id event that has data. With no events, the date is the default
            // DateTime and the user name is null.
            var eventos = processo.Eventos.OrderBy(e => e.Id).ToList();
            var primeiro = eventos.FirstOrDefault();
            var proposta = Item(eventos.LastOrDefault(e => e.Dados != null)?.Dados);
            string nomeDoUsuario = null;
            if (primeiro != null)
                nomes.TryGetValue(primeiro.IdUsuario, out nomeDoUsuario);
            // The item name prefers the latest proposal. When no event has data, it falls back to
            // the stored item whose id is IdOrigem, and to null if that item does not exist.
            return new ProcessoDeCadastroDeItemDeEstoqueDTO
            {
                Id = processo.Id,
                IdItemDeEstoque = processo.IdOrigem,
                NomeDoItem = proposta?.Nome ?? WorkingUnit.GetDb().Banco.Tabela<ItemDeEstoqueBO>().FirstOrDefault(i => i.Id == processo.IdOrigem)?.Nome,
                Operacao = processo.Operacao,
                Situacao = processo.Situacao,
                DataEHora = primeiro?.DataEHora ?? default,
                NomeDoUsuario = nomeDoUsuario
            };
        }

        /// <summary>
        /// Null JSON gives null; malformed JSON makes the deserializer throw.
        /// </summary>
        private static ItemDeEstoqueDTO Item(string json)
        {
            return json == null ? null : JsonConvert.DeserializeObject<ItemDeEstoqueDTO>(json);
        }
    }
}
