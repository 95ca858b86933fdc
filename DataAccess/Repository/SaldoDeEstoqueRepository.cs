using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace DataAccess.Repository
{
    /// <summary>
    /// Validação dos saldos: refaz as fichas tocadas pelos movimentos, a partir da data mais antiga
    /// de cada uma, e recusa um saldo que fique negativo.
    /// </summary>
    public class SaldoDeEstoqueRepository
    {
        private readonly Repositorio repositorio;

        public SaldoDeEstoqueRepository() : this(new Repositorio())
        {
        }

        public SaldoDeEstoqueRepository(Repositorio repositorio)
        {
            this.repositorio = repositorio;
        }

        public void Valida(IEnumerable<MovimentoDeEstoqueBO> movimentos)
        {
            foreach (var ficha in movimentos.GroupBy(m => m.Chave))
                repositorio.FichasDeEstoque.ConsultaFicha(ficha.Key, ficha.Min(m => m.Data)).Recalcula();
        }

        /// <summary>O saldo atual de cada local, item e lote movimentado, dos locais e itens pedidos.</summary>
        public Dictionary<FichaDeEstoqueBO.Chave, SaldoDeEstoque> ListaSaldosAtuais(IEnumerable<int> idsLocais, IEnumerable<int> idsItens)
        {
            var locais = idsLocais.ToList();
            var itens = idsItens.ToList();
            return repositorio.MovimentosDeEstoque.ListaMovimentos(locais, itens).GroupBy(m => m.Chave).ToDictionary(g => g.Key, g => new SaldoDeEstoque
            {
                IdLocalDeArmazenagem = g.Key.IdLocalDeArmazenagem,
                IdItem = g.Key.IdItemDeEstoque,
                IdLote = g.Key.IdLote,
                Quantidade = g.Sum(m => m.IsEntrada ? m.Quantidade : -m.Quantidade),
                Valor = g.Sum(m => m.IsEntrada ? m.Valor : -m.Valor)
            });
        }

        /// <summary>O saldo da ficha ao fim do dia: quantidade, valor e custo médio (o da ficha).</summary>
        public SaldoDeEstoqueDTO ConsultaSaldo(int idLocal, int idItem, int? idLote, DateTime data)
        {
            var ficha = repositorio.FichasDeEstoque.ConsultaFicha(new FichaDeEstoqueBO.Chave { IdLocalDeArmazenagem = idLocal, IdItemDeEstoque = idItem, IdLote = idLote }, data.Date.AddDays(1));
            return new SaldoDeEstoqueDTO
            {
                Quantidade = ficha.SaldoInicial,
                Valor = ficha.ValorInicial,
                CustoMedio = ficha.SaldoInicial > 0 ? Math.Round(ficha.ValorInicial / ficha.SaldoInicial, 6) : 0
            };
        }

        public void Valida(MovimentoDeEstoqueBO movimento)
        {
            Valida(new[] { movimento });
        }
    }
}
