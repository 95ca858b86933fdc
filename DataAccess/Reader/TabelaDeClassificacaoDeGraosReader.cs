/*
 * Reads grain classification tables from the working unit and offers them in two shapes: a light
 * proxy carrying only Id and Nome, and a full DTO with its discount bands. Both lists are ordered
 * by Nome. ConsultaTabela shares ParaDTO with the full list and gives null for an unknown Id.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using DataTransfer.Proxy;
using Domain.Graos;

namespace DataAccess.Reader
{
    public class TabelaDeClassificacaoDeGraosReader
    {
        private static List<TabelaDeClassificacaoDeGraosBO> Tabelas
        {
            get { return WorkingUnit.GetDb().Banco.Tabela<TabelaDeClassificacaoDeGraosBO>(); }
        }

        public List<TabelaDeClassificacaoDeGraosProxy> ListaTabelasProxy()
        {
            // Only Id and Nome are copied; the bands are not carried into the proxy.
            return Tabelas.OrderBy(t => t.Nome).Select(t => new TabelaDeClassificacaoDeGraosProxy { Id = t.Id, Nome = t.Nome }).ToList();
        }

        public List<TabelaDeClassificacaoDeGraosDTO> ListaTabelasDTO()
        {
            return Tabelas.OrderBy(t => t.Nome).Select(ParaDTO).ToList();
        }

        /// <summary>A tabela, ou null.</summary>
        public TabelaDeClassificacaoDeGraosDTO ConsultaTabela(int id)
        {
            var tabela = Tabelas.FirstOrDefault(t => t.Id == id);
            return tabela == null ? null : ParaDTO(tabela);
        }

        /// <summary>
        /// Each band becomes a new FaixaDTO in a new list, so adding to or removing from the DTO's
        /// Faixas leaves the BO's list as it was.
        /// </summary>
        private static TabelaDeClassificacaoDeGraosDTO ParaDTO(TabelaDeClassificacaoDeGraosBO t)
        {
            return new TabelaDeClassificacaoDeGraosDTO
            {
                Id = t.Id,
                TimeStamp = t.TimeStamp,
                Nome = t.Nome,
                IdCultura = t.IdCultura,
                Faixas = t.Faixas.Select(f => new TabelaDeClassificacaoDeGraosDTO.FaixaDTO { Caracteristica = f.Caracteristica, ValorInicial = f.ValorInicial, ValorFinal = f.ValorFinal, PercentualDeDesconto = f.PercentualDeDesconto }).ToList()
            };
        }
    }
}
