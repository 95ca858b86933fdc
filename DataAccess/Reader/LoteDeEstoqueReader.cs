/*
 * Lists and looks up stock lots. Every call re-reads the lot table through Lotes and maps each lot
 * with ParaDTO. The lookups return null instead of throwing when no lot matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class LoteDeEstoqueReader
    {
        /// <summary>
        /// Fetched again on each access, so every call sees the table as it stands at that moment.
        /// </summary>
        private static List<LoteDeEstoqueBO> Lotes
        {
            get { return WorkingUnit.GetDb().Banco.Tabela<LoteDeEstoqueBO>(); }
        }

        public List<LoteDeEstoqueDTO> ListaLotesDoItem(int idItemDeEstoque)
        {
            // Sorted by the lot number as text, so "10" comes before "9".
            return Lotes.Where(l => l.IdItemDeEstoque == idItemDeEstoque).OrderBy(l => l.Numero).Select(ParaDTO).ToList();
        }

        /// <summary>O lote; nulo quando não existe.</summary>
        public LoteDeEstoqueDTO ConsultaLote(int id)
        {
            var lote = Lotes.FirstOrDefault(l => l.Id == id);
            return lote == null ? null : ParaDTO(lote);
        }

        /// <summary>O lote do item com o número; nulo quando não existe.</summary>
        public LoteDeEstoqueDTO ConsultaLote(int idItemDeEstoque, string numero)
        {
            // The given number is trimmed and compared case-insensitively, so " l-7 " finds lot
            // "L-7". A null number matches only lots whose number is null.
            numero = numero?.Trim();
            var lote = Lotes.FirstOrDefault(l => l.IdItemDeEstoque == idItemDeEstoque && string.Equals(l.Numero, numero, StringComparison.OrdinalIgnoreCase));
            return lote == null ? null : ParaDTO(lote);
        }

        private static LoteDeEstoqueDTO ParaDTO(LoteDeEstoqueBO lote)
        {
            return new LoteDeEstoqueDTO
            {
                Id = lote.Id,
                IdItemDeEstoque = lote.IdItemDeEstoque,
                Numero = lote.Numero,
                Descricao = lote.Descricao,
                DataDeFabricacao = lote.DataDeFabricacao,
                DataDeValidade = lote.DataDeValidade
            };
        }
    }
}
