using System;
using System.Collections.Generic;
using System.Linq;
using Domain.Evento;
using Newtonsoft.Json;

namespace Domain.Estoques
{
    /// <summary>
    /// Ficha de estoque de um item num local (e lote) a partir de uma data: o saldo anterior à data
    /// e os movimentos dali em diante, recalculados pelo custo médio.
    /// </summary>
    public class FichaDeEstoqueBO : BasicBO
    {
        public int IdLocalDeArmazenagem { get; set; }
        public int IdItemDeEstoque { get; set; }
        public int? IdLote { get; set; }

        [JsonIgnore]
        public LoteDeEstoqueBO Lote { get; set; }

        public DateTime DataReferencia { get; set; }

        /// <summary>Saldo em quantidade e valor antes da data de referência.</summary>
        public decimal SaldoInicial { get; set; }
        public decimal ValorInicial { get; set; }

        public List<MovimentoDeEstoqueBO> Itens { get; set; } = new List<MovimentoDeEstoqueBO>();

        [JsonIgnore]
        public Chave ChaveDaFicha
        {
            get { return new Chave { IdLocalDeArmazenagem = IdLocalDeArmazenagem, IdItemDeEstoque = IdItemDeEstoque, IdLote = IdLote }; }
        }

        [JsonIgnore]
        public decimal Saldo
        {
            get { return Itens.Count == 0 ? SaldoInicial : Itens.Last().SaldoQuantidade; }
        }

        [JsonIgnore]
        public decimal Valor
        {
            get { return Itens.Count == 0 ? ValorInicial : Itens.Last().SaldoValor; }
        }

        /// <summary>O último custo médio diferente de zero, do saldo inicial ao último movimento.</summary>
        [JsonIgnore]
        public decimal UltimoCustoMedioDiferenteDeZero
        {
            get
            {
                var custos = new[] { CustoMedioDe(SaldoInicial, ValorInicial) }.Concat(Itens.Select(i => i.CustoMedio));
                return custos.LastOrDefault(c => c != 0);
            }
        }

        public MovimentoDeEstoqueBO Entrada(string origem, int idOrigem, DateTime data, decimal quantidade, decimal valor, string historico = null)
        {
            return Adiciona(new MovimentoDeEstoqueBO { Origem = origem, IdOrigem = idOrigem, Data = data, IsEntrada = true, Quantidade = quantidade, Valor = valor, Historico = historico });
        }

        /// <summary>Saída valorizada pelo custo médio da ficha na data.</summary>
        public MovimentoDeEstoqueBO Saida(string origem, int idOrigem, DateTime data, decimal quantidade, string historico = null)
        {
            var saida = Adiciona(new MovimentoDeEstoqueBO { Origem = origem, IdOrigem = idOrigem, Data = data, IsEntrada = false, Quantidade = quantidade, Historico = historico });
            Recalcula();
            return saida;
        }

        /// <summary>O movimento da ficha de um documento, ou null.</summary>
        public MovimentoDeEstoqueBO RecuperaItem(string origem, int idOrigem)
        {
            return Itens.FirstOrDefault(i => i.Origem == origem && i.IdOrigem == idOrigem);
        }

        private MovimentoDeEstoqueBO Adiciona(MovimentoDeEstoqueBO movimento)
        {
            movimento.IdLocalDeArmazenagem = IdLocalDeArmazenagem;
            movimento.IdItemDeEstoque = IdItemDeEstoque;
            movimento.IdLote = IdLote;
            Itens.Add(movimento);
            return movimento;
        }

        /// <summary>
        /// Refaz o saldo corrente, movimento a movimento (por data, entradas antes das saídas do
        /// mesmo dia), valorizando as saídas pelo custo médio. Recusa um saldo negativo.
        /// Devolve o evento da alteração do saldo da ficha.
        /// </summary>
        public List<EventoBO> Recalcula()
        {
            Itens = Itens.OrderBy(i => i.Data).ThenBy(i => i.IsEntrada ? 0 : 1).ThenBy(i => i.Id == 0 ? int.MaxValue : i.Id).ToList();
            decimal quantidade = SaldoInicial, valor = ValorInicial;
            foreach (var item in Itens)
            {
                if (item.IsEntrada)
                {
                    quantidade += item.Quantidade;
                    valor += item.Valor;
                }
                else
                {
                    if (item.Quantidade > quantidade)
                        throw new InvalidOperationException(string.Format("Saldo insuficiente do item {0} no local {1}{2} em {3:dd/MM/yyyy}: saldo {4}, saída {5}!",
                            IdItemDeEstoque, IdLocalDeArmazenagem, IdLote == null ? "" : " (lote " + IdLote + ")", item.Data, quantidade, item.Quantidade));
                    item.Valor = item.Quantidade == quantidade ? valor : Math.Round(item.Quantidade * CustoMedioDe(quantidade, valor), 2);
                    quantidade -= item.Quantidade;
                    valor -= item.Valor;
                }
                item.SaldoQuantidade = quantidade;
                item.SaldoValor = valor;
                item.CustoMedio = CustoMedioDe(quantidade, valor);
            }
            return new List<EventoBO>
            {
                new EventoBO
                {
                    Tipo = EventoBO.SaldoDeEstoque,
                    DataEHora = DateTime.Now,
                    IdLocalDeArmazenagem = IdLocalDeArmazenagem,
                    IdItemDeEstoque = IdItemDeEstoque,
                    IdLote = IdLote,
                    DataReferencia = DataReferencia,
                    Saldo = Saldo,
                    CustoMedio = CustoMedioDe(Saldo, Valor)
                }
            };
        }

        private static decimal CustoMedioDe(decimal quantidade, decimal valor)
        {
            return quantidade > 0 ? Math.Round(valor / quantidade, 6) : 0;
        }

        /// <summary>Movimento lançado na ficha por um documento; ValorMovimento é o valor que o recálculo lhe deu.</summary>
        public class Item : MovimentoDeEstoqueBO
        {
        }

        /// <summary>Identifica uma ficha: local, item e lote.</summary>
        public class Chave
        {
            public int IdLocalDeArmazenagem { get; set; }
            public int IdItemDeEstoque { get; set; }
            public int? IdLote { get; set; }

            public override bool Equals(object obj)
            {
                return obj is Chave outra && outra.IdLocalDeArmazenagem == IdLocalDeArmazenagem && outra.IdItemDeEstoque == IdItemDeEstoque && outra.IdLote == IdLote;
            }

            public override int GetHashCode()
            {
                return (IdLocalDeArmazenagem * 397 ^ IdItemDeEstoque) * 397 ^ (IdLote ?? -1);
            }

            public override string ToString()
            {
                return IdLocalDeArmazenagem + "|" + IdItemDeEstoque + "|" + IdLote;
            }
        }
    }
}
