/*
 * Represents an accounting entry tied to a source document, with its debit and credit lines.
 * Atualiza replaces the lines from a DTO. Valida then checks the agricultural year, that every
 * line has an account, and that debits equal credits, throwing InvalidOperationException on the
 * first failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;

namespace Domain.ContabilidadeGerencial
{
    /// <summary>
    /// Lançamento contábil de um documento (Origem, IdOrigem), com partidas de débito e crédito.
    /// </summary>
    public class LancamentoContabilBO : BasicBO
    {
        public string Origem { get; set; }
        public int IdOrigem { get; set; }
        public DateTime? DataReferencia { get; set; }
        public string Historico { get; set; }
        public int? IdEmpresa { get; set; }
        public string NumeroDocumento { get; set; }
        public List<Partida> Partidas { get; set; } = new List<Partida>();

        public void Atualiza(LancamentoContabilDTO dto)
        {
            // A null Origem in the DTO keeps the current one. IdOrigem, IdEmpresa and
            // NumeroDocumento are not changed here, and the rebuilt lines leave the business unit,
            // client and property ids null.
            Origem = dto.Origem ?? Origem;
            DataReferencia = dto.DataReferencia;
            Historico = dto.Historico;
            Partidas = (dto.Partidas ?? new List<LancamentoContabilDTO.PartidaDTO>())
                .Select(p => new Partida { IdContaContabil = p.IdContaContabil, IdCentroDeCusto = p.IdCentroDeCusto, ValorDebito = p.ValorDebito, ValorCredito = p.ValorCredito })
                .ToList();
        }

        /// <summary>Recusa um lançamento de ano agrícola encerrado, sem conta ou com débitos diferentes dos créditos.</summary>
        public void Valida()
        {
            ValidaAnoAgricola();
            // Runs after the year check. An empty Partidas list passes this test and the balance
            // test, since both sums are zero.
            if (Partidas.Any(p => p.IdContaContabil == 0))
                throw new InvalidOperationException("Há partida sem conta contábil no lançamento!");
            // Uses exact decimal equality. Debits of 100.00 and 50.00 against one credit of 150.00
            // pass; a credit of 150.01 fails.
            if (Partidas.Sum(p => p.ValorDebito) != Partidas.Sum(p => p.ValorCredito))
                throw new InvalidOperationException("Os débitos e os créditos do lançamento não conferem!");
        }

        /// <summary>Recusa a data de um ano agrícola encerrado.</summary>
        public void ValidaAnoAgricola()
        {
            // DataReferencia must be set, because Value on a null date throws. A date for which
            // the repository finds no year passes.
            var ano = Repositorio.AnosAgricolas.ConsultaAnoAgricola(DataReferencia.Value);
            if (ano != null && ano.IsEncerrado)
                throw new InvalidOperationException(string.Format("O ano agrícola {0} está encerrado!", ano.Nome));
        }

        public class Partida
        {
            public int IdContaContabil { get; set; }
            public int? IdCentroDeCusto { get; set; }
            public int? IdUnidadeDeNegocio { get; set; }
            public int? IdClienteFornecedor { get; set; }
            public int? IdImovelRural { get; set; }
            public decimal ValorDebito { get; set; }
            public decimal ValorCredito { get; set; }
        }
    }
}
