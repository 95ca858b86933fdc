/*
 * Records a processing run in three steps that must come in order. Atualiza validates a DTO and
 * replaces the input and product lists, keeping the old keys so ChavesDeEstoque still names cards
 * the run no longer touches. The caller loads the cards for those keys and passes them to
 * AtualizaEstoques, which posts the exits, spreads their summed value over the products and
 * recalculates the cards. Contabiliza reads the Valor figures set there; before that they are
 * still zero, because CriaItem does not copy them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Evento;
using Newtonsoft.Json;

namespace Domain.Estoques
{
    /// <summary>
    /// Beneficiamento: numa data, os insumos saem do estoque pelo custo médio e os produtos entram
    /// repartindo entre si o custo consumido, cada um pelo seu percentual do custo.
    /// </summary>
    public class BeneficiamentoBO : BasicBO
    {
        private const string OrigemDoDocumento = "Beneficiamento";

        public DateTime Data { get; set; }
        public List<Item> Insumos { get; set; } = new List<Item>();
        public List<Item> Produtos { get; set; } = new List<Item>();

        /// <summary>As fichas que o beneficiamento tocava antes de Atualiza (numa alteração).</summary>
        private List<FichaDeEstoqueBO.Chave> chavesAnteriores = new List<FichaDeEstoqueBO.Chave>();

        /// <summary>As fichas de todos os insumos e produtos, e numa alteração também as de antes.</summary>
        [JsonIgnore]
        public List<FichaDeEstoqueBO.Chave> ChavesDeEstoque
        {
            // The old keys are added so that a card dropped by an edit is still recalculated after
            // its movements change; Distinct removes keys listed twice.
            get { return Insumos.Concat(Produtos).Select(i => i.Chave).Concat(chavesAnteriores).Distinct().ToList(); }
        }

        public void Atualiza(BeneficiamentoDTO dto)
        {
            // A null list counts as empty, so it fails the check below instead of throwing on
            // Select.
            var insumos = (dto.Insumos ?? new List<BeneficiamentoDTO.ItemDTO>()).Select(CriaItem).ToList();
            var produtos = (dto.Produtos ?? new List<BeneficiamentoDTO.ItemDTO>()).Select(CriaItem).ToList();
            if (insumos.Count == 0 || produtos.Count == 0)
                throw new InvalidOperationException("Informe os insumos e os produtos do beneficiamento!");
            if (insumos.Concat(produtos).Any(i => i.IdLocalDeArmazenagem == 0 || i.IdItemDeEstoque == 0 || i.Quantidade <= 0))
                throw new InvalidOperationException("Informe o local, o item e uma quantidade maior que zero em cada insumo e produto!");
            // The sum must be exactly 100: 60 and 40 pass, but three products at 33.33 total 99.99
            // and are rejected.
            if (produtos.Any(p => p.PercentualDoCusto < 0) || produtos.Sum(p => p.PercentualDoCusto) != 100)
                throw new InvalidOperationException("Os percentuais do custo dos produtos devem somar 100!");
            // A product with an input's location, item and lot would leave and re-enter the same
            // card.
            if (produtos.Any(p => insumos.Any(i => i.Chave.Equals(p.Chave))))
                throw new InvalidOperationException("Um produto não pode ser também insumo no mesmo local e lote!");
            foreach (var item in insumos.Concat(produtos))
            {
                if (Repositorio.ItensDeEstoque.Consulta(item.IdItemDeEstoque) == null)
                    throw new InvalidOperationException("Item de estoque " + item.IdItemDeEstoque + " não encontrado!");
                // A lot must exist and belong to the same item as the line.
                var lote = item.IdLote == null ? null : Repositorio.LotesDeEstoque.ConsultaLote(item.IdLote.Value);
                if (item.IdLote != null && (lote == null || lote.IdItemDeEstoque != item.IdItemDeEstoque))
                    throw new InvalidOperationException("Lote " + item.IdLote + " do item " + item.IdItemDeEstoque + " não encontrado!");
            }

            // This runs only after every check has passed, so a rejected DTO leaves the object
            // unchanged.
            chavesAnteriores = Insumos.Concat(Produtos).Select(i => i.Chave).ToList();
            Data = dto.Data.Date;
            Insumos = insumos;
            Produtos = produtos;
        }

        /// <summary>
        /// Lança as saídas dos insumos (pelo custo médio) e as entradas dos produtos (com a sua parte
        /// do custo dos insumos; o último produto fica com o resto do arredondamento), recalcula
        /// todas as fichas e devolve os seus eventos.
        /// </summary>
        public List<EventoBO> AtualizaEstoques(List<FichaDeEstoqueBO> fichas)
        {
            // Each input's Valor is whatever the card's Saida returns, and the product values are
            // later built from those figures.
            foreach (var insumo in Insumos)
                insumo.Valor = Ficha(fichas, insumo).Saida(OrigemDoDocumento, Id, Data, insumo.Quantidade).Valor;

            var custo = Insumos.Sum(i => i.Valor);
            var restante = custo;
            foreach (var produto in Produtos)
            {
                // The last product takes the remainder, so the product values always add up to the
                // cost. With a cost of 100.00 and shares of 33.33, 33.33 and 33.34, the first two
                // get 33.33 each and the last gets 33.34.
                produto.Valor = produto == Produtos.Last() ? restante : Math.Round(custo * produto.PercentualDoCusto / 100, 2);
                restante -= produto.Valor;
                Ficha(fichas, produto).Entrada(OrigemDoDocumento, Id, Data, produto.Quantidade, produto.Valor);
            }

            // Every card passed in is recalculated, including cards from the old keys, and all
            // their events are collected.
            return fichas.SelectMany(f => f.Recalcula()).ToList();
        }

        /// <summary>Lançamento do custo: débito nas contas dos produtos, crédito nas dos insumos.</summary>
        public LancamentoContabilBO Contabiliza()
        {
            // Lines with a zero value are left out. Debits equal credits because the product
            // values add up to the input values.
            var lancamento = new LancamentoContabilBO
            {
                Repositorio = Repositorio,
                Origem = OrigemDoDocumento,
                IdOrigem = Id,
                DataReferencia = Data,
                Historico = "Beneficiamento " + Id,
                Partidas = Produtos.Where(p => p.Valor != 0).Select(p => Partida(p.IdItemDeEstoque, p.Valor, 0))
                    .Concat(Insumos.Where(i => i.Valor != 0).Select(i => Partida(i.IdItemDeEstoque, 0, i.Valor)))
                    .ToList()
            };
            lancamento.Valida();
            return lancamento;
        }

        /// <summary>
        /// Throws when the item has no accounting account.
        /// </summary>
        private LancamentoContabilBO.Partida Partida(int idItem, decimal debito, decimal credito)
        {
            var item = Repositorio.ItensDeEstoque.Consulta(idItem);
            var conta = item.IdContaContabil ?? throw new InvalidOperationException("O item de estoque " + item.Nome + " não tem conta contábil!");
            return new LancamentoContabilBO.Partida { IdContaContabil = conta, ValorDebito = debito, ValorCredito = credito };
        }

        private static Item CriaItem(BeneficiamentoDTO.ItemDTO dto)
        {
            return new Item { IdLocalDeArmazenagem = dto.IdLocalDeArmazenagem, IdItemDeEstoque = dto.IdItemDeEstoque, IdLote = dto.IdLote, Quantidade = dto.Quantidade, PercentualDoCusto = dto.PercentualDoCusto };
        }

        /// <summary>
        /// Throws when the caller did not pass in the card for this key.
        /// </summary>
        private static FichaDeEstoqueBO Ficha(List<FichaDeEstoqueBO> fichas, Item item)
        {
            return fichas.FirstOrDefault(f => f.ChaveDaFicha.Equals(item.Chave))
                ?? throw new InvalidOperationException("Ficha de estoque " + item.Chave + " não encontrada!");
        }

        /// <summary>Um insumo ou produto: item, local, lote e quantidade; o valor é calculado.</summary>
        public class Item
        {
            public int Id { get; set; }
            public int IdLocalDeArmazenagem { get; set; }
            public int IdItemDeEstoque { get; set; }
            public int? IdLote { get; set; }
            public decimal Quantidade { get; set; }
            public decimal PercentualDoCusto { get; set; }
            public decimal Valor { get; set; }

            [JsonIgnore]
            public FichaDeEstoqueBO.Chave Chave
            {
                // A new key is built on each read, so comparisons rely on Equals rather than on
                // reference identity.
                get { return new FichaDeEstoqueBO.Chave { IdLocalDeArmazenagem = IdLocalDeArmazenagem, IdItemDeEstoque = IdItemDeEstoque, IdLote = IdLote }; }
            }
        }
    }
}
