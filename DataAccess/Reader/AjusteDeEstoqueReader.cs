/*
 * Rebuilds one stock adjustment for display. It reads the movement from the open database, then
 * the accounting entry whose origin points to that movement, and copies both into one DTO together
 * with the entry's partidas.
 */
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class AjusteDeEstoqueReader
    {
        /// <summary>
        /// O ajuste: o movimento de origem "Ajuste" com o Id e o seu lançamento contábil (origem
        /// "MovimentoDeEstoque", IdOrigem = Id do movimento) ou null sem lançamento; nulo quando não existe.
        /// </summary>
        public AjusteDeEstoqueDTO Consulta(int idMovimento)
        {
            var banco = WorkingUnit.GetDb().Banco;
            // Both conditions must hold, so an Id that belongs to a movement of another origin
            // also gives null.
            var movimento = banco.Tabela<MovimentoDeEstoqueBO>().FirstOrDefault(m => m.Id == idMovimento && m.Origem == "Ajuste");
            if (movimento == null)
                return null;
            // Only the first matching entry is taken; any others for the same movement are
            // ignored.
            var lancamento = banco.Tabela<LancamentoContabilBO>().FirstOrDefault(l => l.Origem == "MovimentoDeEstoque" && l.IdOrigem == idMovimento);
            // The entry's DataReferencia is read with .Value, so an entry without a reference date
            // throws InvalidOperationException. The partidas keep the entry's order.
            return new AjusteDeEstoqueDTO
            {
                Id = movimento.Id,
                Data = movimento.Data,
                IdLocalDeArmazenagem = movimento.IdLocalDeArmazenagem,
                IdItemDeEstoque = movimento.IdItemDeEstoque,
                IdLote = movimento.IdLote,
                IsEntrada = movimento.IsEntrada,
                Quantidade = movimento.Quantidade,
                Valor = movimento.Valor,
                Historico = movimento.Historico,
                LancamentoContabil = lancamento == null ? null : new LancamentoContabilDTO
                {
                    Id = lancamento.Id,
                    Origem = lancamento.Origem,
                    DataReferencia = lancamento.DataReferencia.Value,
                    Historico = lancamento.Historico,
                    Partidas = lancamento.Partidas.Select(p => new LancamentoContabilDTO.PartidaDTO
                    {
                        IdContaContabil = p.IdContaContabil,
                        IdCentroDeCusto = p.IdCentroDeCusto,
                        ValorDebito = p.ValorDebito,
                        ValorCredito = p.ValorCredito
                    }).ToList()
                }
            };
        }
    }
}
