/*
 * Keeps moisture determinations and exposes them only as DTOs, mapping them through Grava and
 * ParaDTO. Unlike most repositories here it builds its own Repositorio, so each write method calls
 * SubmitChanges itself once its changes are done. Saving one DTO, importing many and deleting all
 * follow this flow, and batch imports skip readings that are already stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Graos;

namespace DataAccess.Repository
{
    /// <summary>
    /// Determinações de umidade lidas e gravadas como DTOs; cada gravação é submetida aqui e devolve
    /// ao DTO o Id e o TimeStamp gravados.
    /// </summary>
    public class DeterminacaoDeUmidadeRepository : BasicRepository<DeterminacaoDeUmidadeBO>
    {
        public DeterminacaoDeUmidadeRepository() : base(new Repositorio())
        {
        }

        public List<DeterminacaoDeUmidadeDTO> ListaDeterminacoes(DateTime dataInicial, DateTime dataFinal)
        {
            // Covers whole days: from midnight of dataInicial up to, but not including, midnight
            // after dataFinal. A range from the 1st to the 3rd therefore includes a reading at
            // 23:59 on the 3rd.
            return Tabela.Where(d => d.DataEHora >= dataInicial.Date && d.DataEHora < dataFinal.Date.AddDays(1)).OrderBy(d => d.DataEHora).Select(ParaDTO).ToList();
        }

        /// <summary>As determinações do produto (pelo nome) ainda não ligadas a uma carga.</summary>
        public List<DeterminacaoDeUmidadeDTO> ListaDeterminacoesSemVinculo(string nomeDoProduto)
        {
            // Only rows with no IdRomaneioDeEntrada count. The name is trimmed and compared
            // ignoring case, so " Soja " matches "SOJA".
            return Tabela.Where(d => d.IdRomaneioDeEntrada == null && string.Equals(d.NomeDoProduto, nomeDoProduto?.Trim(), StringComparison.OrdinalIgnoreCase))
                .OrderBy(d => d.DataEHora).Select(ParaDTO).ToList();
        }

        /// <summary>A determinação, ou null.</summary>
        public DeterminacaoDeUmidadeDTO ConsultaDeterminacao(int id)
        {
            var determinacao = Tabela.FirstOrDefault(d => d.Id == id);
            return determinacao == null ? null : ParaDTO(determinacao);
        }

        public void SalvaDeterminacao(DeterminacaoDeUmidadeDTO dto)
        {
            Grava(dto);
            // On a bad DTO, Grava throws before this line, so nothing is submitted.
            Repositorio.SubmitChanges();
        }

        /// <summary>Importação de arquivo: grava as leituras novas; uma já gravada (mesmo produto, amostra e hora) fica com Id 0.</summary>
        public void SalvaDeterminacoes(IEnumerable<DeterminacaoDeUmidadeDTO> dtos)
        {
            foreach (var dto in dtos)
            {
                // Only new DTOs are checked for duplicates, by exact DataEHora, NumeroDaAmostra
                // and case-insensitive product. A skipped DTO keeps Id 0, which tells the caller
                // it was already stored.
                if (dto.Id == 0 && Tabela.Any(d => d.DataEHora == dto.DataEHora && d.NumeroDaAmostra == dto.NumeroDaAmostra
                    && string.Equals(d.NomeDoProduto, dto.NomeDoProduto, StringComparison.OrdinalIgnoreCase)))
                    continue;
                Grava(dto);
            }
            // One submit covers the whole batch. If Grava throws midway, the exception leaves
            // before this line and the batch is not submitted.
            Repositorio.SubmitChanges();
        }

        public void ExcluiDeterminacao(int id)
        {
            // RemoveAll returning 0 means no row has that Id, and the error is raised before any
            // submit.
            if (Tabela.RemoveAll(d => d.Id == id) == 0)
                throw new InvalidOperationException("Determinação de umidade não encontrada!");
            Repositorio.SubmitChanges();
        }

        private void Grava(DeterminacaoDeUmidadeDTO dto)
        {
            // Id 0 means a new record; any other Id must exist or the save fails. The product
            // check comes after the lookup but before any field is written, so a rejected DTO
            // never half-updates an existing row.
            var determinacao = dto.Id == 0 ? new DeterminacaoDeUmidadeBO() : ConsultaPorId(dto.Id) ?? throw new InvalidOperationException("Determinação de umidade não encontrada!");
            if (string.IsNullOrWhiteSpace(dto.NomeDoProduto))
                throw new InvalidOperationException("Informe o produto da determinação de umidade!");
            determinacao.DataEHora = dto.DataEHora;
            determinacao.NomeDoProduto = dto.NomeDoProduto.Trim();
            determinacao.NumeroDaAmostra = dto.NumeroDaAmostra;
            determinacao.Umidade = dto.Umidade;
            determinacao.Temperatura = dto.Temperatura;
            determinacao.PesoHectolitrico = dto.PesoHectolitrico;
            determinacao.IdRomaneioDeEntrada = dto.IdRomaneioDeEntrada;
            // The TimeStamp is the 8 bytes of the current local clock ticks, renewed on every
            // save.
            determinacao.TimeStamp = BitConverter.GetBytes(DateTime.Now.Ticks);
            // Inclui is called for new and existing rows alike.
            Inclui(determinacao);
            // Written back after Inclui, so the caller's DTO carries the Id and TimeStamp of the
            // stored row.
            dto.Id = determinacao.Id;
            dto.TimeStamp = determinacao.TimeStamp;
        }

        private static DeterminacaoDeUmidadeDTO ParaDTO(DeterminacaoDeUmidadeBO d)
        {
            return new DeterminacaoDeUmidadeDTO
            {
                Id = d.Id, TimeStamp = d.TimeStamp, DataEHora = d.DataEHora, NomeDoProduto = d.NomeDoProduto, NumeroDaAmostra = d.NumeroDaAmostra,
                Umidade = d.Umidade, Temperatura = d.Temperatura, PesoHectolitrico = d.PesoHectolitrico, IdRomaneioDeEntrada = d.IdRomaneioDeEntrada
            };
        }
    }
}
