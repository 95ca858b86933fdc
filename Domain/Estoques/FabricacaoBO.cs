using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;

namespace Domain.Estoques
{
    /// <summary>
    /// Fabricação: numa data, os ingredientes saem do estoque pelo custo médio e a quantidade
    /// fabricada do produto entra no seu local com o custo dos ingredientes.
    /// </summary>
    public class FabricacaoBO : BasicBO
    {
        private const string OrigemDoDocumento = "Fabricação";

        public DateTime Data { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public int IdItemDeEstoque { get; set; }
        public int? IdLote { get; set; }
        public decimal Quantidade { get; set; }

        /// <summary>O custo do produto: a soma dos valores das saídas dos ingredientes.</summary>
        public decimal Valor { get; set; }

        public List<Ingrediente> Ingredientes { get; set; } = new List<Ingrediente>();

        public void Atualiza(FabricacaoDTO dto)
        {
            var ingredientes = (dto.Ingredientes ?? new List<FabricacaoDTO.IngredienteDTO>())
                .Select(i => new Ingrediente { IdLocalDeArmazenagem = i.IdLocalDeArmazenagem, IdItemDeEstoque = i.IdItemDeEstoque, IdLote = i.IdLote, Quantidade = i.Quantidade })
                .ToList();
            if (dto.IdLocalDeArmazenagem == 0 || dto.IdItemDeEstoque == 0 || dto.Quantidade <= 0)
                throw new InvalidOperationException("Informe o local, o produto e uma quantidade fabricada maior que zero!");
            if (ingredientes.Count == 0)
                throw new InvalidOperationException("Informe os ingredientes da fabricação!");
            if (ingredientes.Any(i => i.IdLocalDeArmazenagem == 0 || i.IdItemDeEstoque == 0 || i.Quantidade <= 0))
                throw new InvalidOperationException("Informe o local, o item e uma quantidade maior que zero em cada ingrediente!");
            if (ingredientes.Any(i => i.IdLocalDeArmazenagem == dto.IdLocalDeArmazenagem && i.IdItemDeEstoque == dto.IdItemDeEstoque && i.IdLote == dto.IdLote))
                throw new InvalidOperationException("O produto não pode ser também ingrediente no mesmo local e lote!");
            foreach (var item in ingredientes.Select(i => new { i.IdItemDeEstoque, i.IdLote }).Concat(new[] { new { dto.IdItemDeEstoque, dto.IdLote } }))
            {
                if (Repositorio.ItensDeEstoque.Consulta(item.IdItemDeEstoque) == null)
                    throw new InvalidOperationException("Item de estoque " + item.IdItemDeEstoque + " não encontrado!");
                var lote = item.IdLote == null ? null : Repositorio.LotesDeEstoque.ConsultaLote(item.IdLote.Value);
                if (item.IdLote != null && (lote == null || lote.IdItemDeEstoque != item.IdItemDeEstoque))
                    throw new InvalidOperationException("Lote " + item.IdLote + " do item " + item.IdItemDeEstoque + " não encontrado!");
            }

            Data = dto.Data.Date;
            IdLocalDeArmazenagem = dto.IdLocalDeArmazenagem;
            IdItemDeEstoque = dto.IdItemDeEstoque;
            IdLote = dto.IdLote;
            Quantidade = dto.Quantidade;
            Ingredientes = ingredientes;
        }

        /// <summary>
        /// As saídas dos ingredientes, na ordem deles, e a entrada do produto, por último. As saídas
        /// são valorizadas pela validação dos saldos (SaldosDeEstoque.Valida) depois de gravadas; a
        /// entrada recebe o seu valor em Contabiliza, que vem depois.
        /// </summary>
        public List<MovimentoDeEstoqueBO> CriaMovimentosDeEstoque()
        {
            return Ingredientes.Select(i => Movimento(i.IdLocalDeArmazenagem, i.IdItemDeEstoque, i.IdLote, i.Quantidade, false))
                .Concat(new[] { Movimento(IdLocalDeArmazenagem, IdItemDeEstoque, IdLote, Quantidade, true) })
                .ToList();
        }

        /// <summary>
        /// Apropria o custo e faz o lançamento contábil. Os movimentos são os de CriaMovimentosDeEstoque
        /// já valorizados pela validação dos saldos: o valor das saídas passa aos ingredientes e, somado,
        /// ao produto e à sua entrada, cuja ficha é então validada de novo. O lançamento debita a conta
        /// do produto e credita as dos ingredientes.
        /// </summary>
        public LancamentoContabilBO Contabiliza(IEnumerable<MovimentoDeEstoqueBO> movimentos)
        {
            var saidas = movimentos.Where(m => !m.IsEntrada).ToList();
            var entrada = movimentos.Single(m => m.IsEntrada);
            if (saidas.Count != Ingredientes.Count)
                throw new InvalidOperationException("Os movimentos não são os da fabricação " + Id + "!");

            for (var i = 0; i < saidas.Count; i++)
                Ingredientes[i].Valor = saidas[i].Valor;
            Valor = saidas.Sum(s => s.Valor);
            if (entrada.Valor != Valor)
            {
                entrada.Valor = Valor;
                Repositorio.SaldosDeEstoque.Valida(entrada);
            }

            var lancamento = new LancamentoContabilBO { Repositorio = Repositorio, Origem = OrigemDoDocumento, IdOrigem = Id, DataReferencia = Data, Historico = "Fabricação " + Id };
            if (Valor != 0)
                lancamento.Partidas.Add(Partida(IdItemDeEstoque, Valor, 0));
            lancamento.Partidas.AddRange(Ingredientes.Where(i => i.Valor != 0).Select(i => Partida(i.IdItemDeEstoque, 0, i.Valor)));
            lancamento.Valida();
            return lancamento;
        }

        private MovimentoDeEstoqueBO Movimento(int idLocal, int idItem, int? idLote, decimal quantidade, bool isEntrada)
        {
            return new MovimentoDeEstoqueBO { Origem = OrigemDoDocumento, IdOrigem = Id, Data = Data, IdLocalDeArmazenagem = idLocal, IdItemDeEstoque = idItem, IdLote = idLote, IsEntrada = isEntrada, Quantidade = quantidade };
        }

        private LancamentoContabilBO.Partida Partida(int idItem, decimal debito, decimal credito)
        {
            var item = Repositorio.ItensDeEstoque.Consulta(idItem);
            var conta = item.IdContaContabil ?? throw new InvalidOperationException("O item de estoque " + item.Nome + " não tem conta contábil!");
            return new LancamentoContabilBO.Partida { IdContaContabil = conta, ValorDebito = debito, ValorCredito = credito };
        }

        /// <summary>Um ingrediente consumido: item, local, lote e quantidade; o valor é calculado.</summary>
        public class Ingrediente
        {
            public int Id { get; set; }
            public int IdLocalDeArmazenagem { get; set; }
            public int IdItemDeEstoque { get; set; }
            public int? IdLote { get; set; }
            public decimal Quantidade { get; set; }
            public decimal Valor { get; set; }
        }
    }
}
