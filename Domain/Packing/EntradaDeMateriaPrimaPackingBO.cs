/*
 * Atualiza copies the receipt, keeping only the date. GeraMovimentoDeEstoque builds the stock
 * entry, and ContabilizaEntradaEmEstoque posts the movement it is given. Both first look up a
 * record already saved for this origin and Id and overwrite it, so saving the same receipt again
 * updates its movement and entry instead of adding new ones.
 */
using System;
using System.Linq;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Estoques;

namespace Domain.Packing
{
    /// <summary>
    /// Recebimento de matéria prima (uva) no packing house: entra no estoque do local do packing
    /// house pelo valor informado, debitando a conta do item e creditando a contrapartida do packing.
    /// </summary>
    public class EntradaDeMateriaPrimaPackingBO : BasicBO
    {
        /// <summary>
        /// Together with Id, these texts are the keys used to find earlier records, so changing
        /// them stops existing movements and entries from being found and reused.
        /// </summary>
        private const string OrigemDoMovimento = "Matéria prima packing";
        private const string OrigemDoLancamento = "Entrada de matéria prima packing";

        public int IdPackingHouse { get; set; }
        public int? IdOrdemDeProducao { get; set; }
        public DateTime Data { get; set; }
        public int IdItemDeEstoque { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Valor { get; set; }
        public string Historico { get; set; }

        public void Atualiza(EntradaDeMateriaPrimaPackingDTO dto)
        {
            IdPackingHouse = dto.IdPackingHouse;
            IdOrdemDeProducao = dto.IdOrdemDeProducao;
            // The time of day is dropped here, so both the movement and the entry carry only the
            // date.
            Data = dto.Data.Date;
            IdItemDeEstoque = dto.IdItemDeEstoque;
            Quantidade = dto.Quantidade;
            Valor = dto.Valor;
            Historico = dto.Historico;
        }

        /// <summary>A entrada no estoque; a de uma gravação anterior é reaproveitada, não repetida.</summary>
        public MovimentoDeEstoqueBO GeraMovimentoDeEstoque()
        {
            // The stock location is taken from the packing house, so changing IdPackingHouse moves
            // the entry to that house's location.
            var packing = Repositorio.PackingHouses.Consulta(IdPackingHouse) ?? throw new InvalidOperationException("Packing house não encontrado!");
            // Only the first movement found for this origin and Id is reused.
            var movimento = Repositorio.MovimentosDeEstoque.ListaMovimentos(OrigemDoMovimento, Id).FirstOrDefault() ?? new MovimentoDeEstoqueBO();
            movimento.Origem = OrigemDoMovimento;
            movimento.IdOrigem = Id;
            movimento.Data = Data;
            movimento.IdLocalDeArmazenagem = packing.IdLocalDeArmazenagem;
            movimento.IdItemDeEstoque = IdItemDeEstoque;
            movimento.IsEntrada = true;
            movimento.Quantidade = Quantidade;
            movimento.Valor = Valor;
            // A null history falls back to a text built from the Id; an empty string is kept as it
            // is.
            movimento.Historico = Historico ?? "Entrada de matéria prima packing " + Id;
            return movimento;
        }

        /// <summary>Debita a conta do item e credita a contrapartida do packing house pelo valor do movimento.</summary>
        public LancamentoContabilBO ContabilizaEntradaEmEstoque(MovimentoDeEstoqueBO movimento)
        {
            var packing = Repositorio.PackingHouses.Consulta(IdPackingHouse);
            // The item is read from the movement passed in, not from IdItemDeEstoque.
            var item = Repositorio.ItensDeEstoque.Consulta(movimento.IdItemDeEstoque) ?? throw new InvalidOperationException("Item de estoque não encontrado!");
            var contaDoItem = item.IdContaContabil ?? throw new InvalidOperationException("O item de estoque " + item.Nome + " não tem conta contábil!");
            var contrapartida = packing.IdContaContabilDeContrapartida ?? throw new InvalidOperationException("O packing house " + packing.Nome + " não tem conta de contrapartida!");
            // An entry from an earlier save is reused under the same origin and Id; otherwise a
            // new one is created.
            var lancamento = Repositorio.LancamentosContabeis.Consulta(OrigemDoLancamento, Id) ?? new LancamentoContabilBO();
            lancamento.Repositorio = Repositorio;
            lancamento.Origem = OrigemDoLancamento;
            lancamento.IdOrigem = Id;
            lancamento.DataReferencia = Data;
            lancamento.Historico = movimento.Historico;
            // The lines are replaced outright, so lines from an earlier save never remain; debit
            // and credit carry the same value.
            lancamento.Partidas = new[]
            {
                new LancamentoContabilBO.Partida { IdContaContabil = contaDoItem, ValorDebito = movimento.Valor },
                new LancamentoContabilBO.Partida { IdContaContabil = contrapartida, ValorCredito = movimento.Valor }
            }.ToList();
            // Throws instead of returning an entry that is rejected.
            lancamento.Valida();
            return lancamento;
        }
    }
}
