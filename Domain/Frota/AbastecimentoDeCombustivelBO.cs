/*
 * Records a fuel fill-up of an asset item from a storage location and derives the postings that
 * follow from it. Atualiza copies the DTO fields, and Valida checks the quantity and that the
 * location, fuel item and vehicle exist. BaixaEstoque builds an outgoing stock-card item keyed by
 * this record's Id. Once the stock card has set that item's ValorMovimento, the same item feeds
 * either Contabiliza (a ledger entry) or GeraAdiantamentoAFornecedor (an advance). Both of these
 * read the fuel's ledger account through ContaDoEstoque, which throws when the item has none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Estoques;
using Domain.Financeiro;
using Domain.Imobilizado;
using Newtonsoft.Json;

namespace Domain.Frota
{
    /// <summary>
    /// Abastecimento de um veículo (item do imobilizado) com combustível de um local de armazenagem:
    /// baixa o estoque do combustível e é contabilizado como consumo ou como adiantamento ao
    /// proprietário do veículo.
    /// </summary>
    public class AbastecimentoDeCombustivelBO : BasicBO
    {
        /// <summary>
        /// Tags the stock item built by BaixaEstoque, paired with this record's Id as IdOrigem.
        /// </summary>
        public const string OrigemDoMovimento = "AbastecimentoDeCombustivel";

        public DateTime DataReferencia { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public int IdItemDeEstoque { get; set; }
        public int IdItemDeImobilizado { get; set; }
        public decimal Quantidade { get; set; }
        public decimal? Odometro { get; set; }
        public decimal? Horimetro { get; set; }
        public string Motorista { get; set; }
        public int IdContaDebito { get; set; }
        public int? IdCentroDeCusto { get; set; }
        public string Origem { get; set; }
        public string IdExterno { get; set; }

        [JsonIgnore]
        public LocalDeArmazenagemBO LocalDeArmazenagem
        {
            // The table is queried again on every read; nothing is cached, so each use of this
            // property costs a lookup.
            get { return WorkingUnit.GetDb().Banco.Tabela<LocalDeArmazenagemBO>().FirstOrDefault(l => l.Id == IdLocalDeArmazenagem); }
        }

        [JsonIgnore]
        public ItemDeImobilizadoBO ItemDeImobilizado
        {
            // Like LocalDeArmazenagem, this runs a fresh query on each read.
            get { return WorkingUnit.GetDb().Banco.Tabela<ItemDeImobilizadoBO>().FirstOrDefault(i => i.Id == IdItemDeImobilizado); }
        }

        /// <summary>
        /// Copies the editable fields only; Id, Origem and IdExterno keep their current values, and
        /// nothing is checked here, so Valida must be called separately.
        /// </summary>
        public void Atualiza(AbastecimentoDeCombustivelDTO dto)
        {
            DataReferencia = dto.DataReferencia;
            IdLocalDeArmazenagem = dto.IdLocalDeArmazenagem;
            IdItemDeEstoque = dto.IdItemDeEstoque;
            IdItemDeImobilizado = dto.IdItemDeImobilizado;
            Quantidade = dto.Quantidade;
            Odometro = dto.Odometro;
            Horimetro = dto.Horimetro;
            Motorista = dto.Motorista;
            IdContaDebito = dto.IdContaDebito;
            IdCentroDeCusto = dto.IdCentroDeCusto;
        }

        /// <summary>Recusa o abastecimento sem quantidade, ou de local, combustível ou veículo inexistente.</summary>
        public void Valida()
        {
            // Zero and negative quantities are both rejected; the stock item later carries this
            // value as a positive quantity with IsEntrada false.
            if (Quantidade <= 0)
                throw new InvalidOperationException("Informe a quantidade abastecida!");
            if (LocalDeArmazenagem == null)
                throw new InvalidOperationException(string.Format("Local de armazenagem {0} não encontrado!", IdLocalDeArmazenagem));
            // The fuel is looked up through Repositorio, while the location and vehicle come from
            // the WorkingUnit database.
            if (Repositorio.ItensDeEstoque.Consulta(IdItemDeEstoque) == null)
                throw new InvalidOperationException(string.Format("Combustível {0} não encontrado!", IdItemDeEstoque));
            if (ItemDeImobilizado == null)
                throw new InvalidOperationException(string.Format("Veículo {0} não encontrado!", IdItemDeImobilizado));
        }

        /// <summary>A saída do combustível, valorizada pelo custo médio quando a ficha é recalculada.</summary>
        public FichaDeEstoqueBO.Item BaixaEstoque()
        {
            // No value is set here, so ValorMovimento must be filled in by the stock card before
            // the item is passed to Contabiliza or GeraAdiantamentoAFornecedor.
            return new FichaDeEstoqueBO.Item
            {
                Repositorio = Repositorio,
                Origem = OrigemDoMovimento,
                IdOrigem = Id,
                Data = DataReferencia,
                IdLocalDeArmazenagem = IdLocalDeArmazenagem,
                IdItemDeEstoque = IdItemDeEstoque,
                IsEntrada = false,
                Quantidade = Quantidade,
                Historico = string.Format("Abastecimento {0} do veículo {1}", Id, IdItemDeImobilizado)
            };
        }

        /// <summary>Débito na conta de consumo (com o centro de custo), crédito no estoque do combustível, pelo valor da baixa.</summary>
        public LancamentoContabilBO Contabiliza(FichaDeEstoqueBO.Item item, int idContaDebito, int? idCentroDeCusto)
        {
            // The entry points at the stock item (Origem "MovimentoDeEstoque", IdOrigem item.Id),
            // not at this fill-up. The debit account and cost centre come from the arguments, not
            // from IdContaDebito or IdCentroDeCusto. Debit and credit carry the same
            // ValorMovimento, so the two lines always balance.
            var lancamento = new LancamentoContabilBO
            {
                Repositorio = Repositorio,
                Origem = "MovimentoDeEstoque",
                IdOrigem = item.Id,
                DataReferencia = item.Data,
                Historico = item.Historico,
                Partidas = new List<LancamentoContabilBO.Partida>
                {
                    new LancamentoContabilBO.Partida { IdContaContabil = idContaDebito, IdCentroDeCusto = idCentroDeCusto, ValorDebito = item.ValorMovimento },
                    new LancamentoContabilBO.Partida { IdContaContabil = ContaDoEstoque(), ValorCredito = item.ValorMovimento }
                }
            };
            // Throws before anything is returned if the entry is rejected.
            lancamento.Valida();
            return lancamento;
        }

        /// <summary>Adiantamento ao proprietário do veículo, no valor da baixa do combustível.</summary>
        public AdiantamentoAFornecedorBO GeraAdiantamentoAFornecedor(FichaDeEstoqueBO.Item item, ContaDeAdiantamentoBO contaDeAdiantamento)
        {
            // The advance takes its value and history from the valued stock item, and it is
            // returned without any validation.
            return new AdiantamentoAFornecedorBO
            {
                Repositorio = Repositorio,
                IdContaDeAdiantamento = contaDeAdiantamento.Id,
                IdContaContabil = contaDeAdiantamento.IdContaContabil,
                IdContaContabilDoEstoque = ContaDoEstoque(),
                IdAbastecimentoDeCombustivel = Id,
                Data = DataReferencia,
                Valor = item.ValorMovimento,
                Historico = item.Historico
            };
        }

        private int ContaDoEstoque()
        {
            var combustivel = Repositorio.ItensDeEstoque.Consulta(IdItemDeEstoque);
            // If the fuel item does not exist, the message shows its id; if it exists without an
            // account, it shows its name instead.
            return combustivel?.IdContaContabil ?? throw new InvalidOperationException(string.Format("O item de estoque {0} não tem conta contábil!", combustivel?.Nome ?? IdItemDeEstoque.ToString()));
        }
    }
}
